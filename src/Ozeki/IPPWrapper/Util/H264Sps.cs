/*
 * Reads the picture size, profile, level, ID and frame rate out of an H.264 sequence parameter set
 * NAL unit. The constructor keeps the raw bytes and checks the NAL type. It then strips the
 * emulation-prevention bytes and hands the result to ParseSps. ParseSps reads fields strictly in
 * bitstream order and calls ParseVui for the optional VUI block. Any value that is never reached
 * keeps its default of zero or false.
 */
using System.IO;
using Ozeki.Utils;

namespace Ozeki.IPPWrapper.Util
{
    internal class H264Sps
    {
        /// <summary>
        /// Fields parsed in stream order and kept only privately; the public properties below carry
        /// the values callers use.
        /// </summary>
        private uint constraint_set0_flag;
        private uint constraint_set1_flag;
        private uint constraint_set2_flag;
        private uint constraint_set3_flag;
        private uint constraint_set4_flag;
        private uint separateColourPlaneFlag;
        private uint bitDepthLumaMinus8;
        private uint bitChromaLumaMinus8;
        private uint qpprimeYZeroTransformBypassFlag;
        private uint log2MaxFrameNumMinus4;
        private uint log2MaxPicOrderCntLsbMinus4;
        private uint deltaPicOrderAlwaysZeroFlag;
        private int offsetForNonRefPic;
        private int offsetForTopToBottomField;
        private int offset_for_ref_frame;
        private uint maxNumRefFrames;
        private uint gapsInFrameNumValueAllowedFlag;
        private uint mbAdaptiveFrameFieldFlag;
        private uint direct8x8InferenceFlag;
        private uint sar_width;
        private uint sar_height;
        private uint overscan_appropriate_flag;
        private uint video_format;
        private uint video_full_range_flag;
        private uint colour_primaries;
        private uint transfer_characteristics;
        private uint matrix_coefficients;
        private uint chroma_sample_loc_type_top_field;
        private uint chroma_sample_loc_type_bottom_field;
        private uint timeScale;
        private uint numUnitsInTick;

        /// <summary>
        /// Holds the bytes passed in, whether or not they turned out to be an SPS.
        /// </summary>
        public byte[] SpsData { get; private set; }
        public bool FixedFrameRate { get; private set; }
        public double FrameRate { get; private set; }
        public uint ProfileIdc { get; private set; }
        public uint LevelIdc { get; private set; }
        public uint SpsId { get; private set; }
        public uint Width { get; private set; }
        public uint Height { get; private set; }

        /// <summary>
        /// A null, too short or non-SPS input skips parsing entirely, so every property except
        /// SpsData keeps its default of zero or false.
        /// </summary>
        public H264Sps(byte[] nalu)
        {
            SpsData = nalu;
            if (!NaluIsSps(nalu))
                return;
            ParseSps(RbspUnescape(nalu));
        }

        /// <summary>
        /// Starts at index 1 to drop the one-byte NAL header. Each 00 00 03 sequence is copied as
        /// 00 00 with the 03 removed, so 67 42 00 00 03 01 becomes 42 00 00 01.
        /// </summary>
        private byte[] RbspUnescape(byte[] nalu)
        {
            //http://en.wikipedia.org/wiki/H.264/MPEG-4_AVC#Sequence_parameter_set
            MemoryStream src = new MemoryStream(nalu.Length);
            for (int i = 1; i < nalu.Length; i++)
            {
                // The bounds test comes first so a trailing 00 00 never reads past the end.
                if (i + 2 < nalu.Length && nalu[i] == 0 && nalu[i + 1] == 0 && nalu[i + 2] == 3)
                {
                    src.WriteByte(nalu[i]);
                    src.WriteByte(nalu[i + 1]);
                    // Together with the loop's own increment, this moves i past the 03 byte.
                    i = i + 2;
                }
                else
                {
                    src.WriteByte(nalu[i]);
                }
            }
            return src.ToArray();
        }

        /// <summary>
        /// The low five bits of the header byte are the H.264 nal_unit_type, and 7 marks an SPS;
        /// for example 0x67 &amp; 0x1f is 7. A lone header byte is rejected because it has no
        /// payload.
        /// </summary>
        public static bool NaluIsSps(byte[] nalu)
        {
            if (nalu == null || nalu.Length < 2)
                return false;
            if ((nalu[0] & 0x1f) != 7)
                return false;
            return true;
        }

        /// <summary>
        /// Every read moves the shared bit position, so fields must be read in exactly this order.
        /// Skipping or reordering one misaligns everything after it.
        /// </summary>
        private void ParseSps(byte[] rbsp)
        {
            //http://en.wikipedia.org/wiki/H.264/MPEG-4_AVC#Sequence_parameter_set
            BitReader reader = new BitReader(new MemoryStream(rbsp), true);
            ProfileIdc = reader.ReadUnsignedBits(8);
            constraint_set0_flag = reader.ReadUnsignedBits(1);
            constraint_set1_flag = reader.ReadUnsignedBits(1);
            constraint_set2_flag = reader.ReadUnsignedBits(1);
            constraint_set3_flag = reader.ReadUnsignedBits(1);
            constraint_set4_flag = reader.ReadUnsignedBits(1);
            // Skips the rest of the constraint byte so the level starts on a byte boundary.
            reader.ReadUnsignedBits(3);
            LevelIdc = reader.ReadUnsignedBits(8);
            SpsId = reader.ReadUnsignedGolomb();
            // Only these profile values carry the chroma format, bit depth and scaling matrix
            // fields in the standard's SPS layout.
            if (ProfileIdc == 100 || ProfileIdc == 110 || ProfileIdc == 122 || ProfileIdc == 244 || ProfileIdc == 44 || ProfileIdc == 83 || ProfileIdc == 86 || ProfileIdc == 118)
            {
                uint chroma_format_idc = reader.ReadUnsignedGolomb();
                if (chroma_format_idc == 3)
                    separateColourPlaneFlag = reader.ReadUnsignedBits(1);
                bitDepthLumaMinus8 = reader.ReadUnsignedGolomb();
                bitChromaLumaMinus8 = reader.ReadUnsignedGolomb();
                qpprimeYZeroTransformBypassFlag = reader.ReadUnsignedBits(1);
                uint seq_scaling_matrix_present_flag = reader.ReadUnsignedBits(1);
                if (seq_scaling_matrix_present_flag == 1)
                {
                    // With chroma format 3, four more 8x8 lists follow the first eight lists.
                    int maxi = (chroma_format_idc != 3) ? 8 : 12;
                    for (int i = 0; i < maxi; i++)
                    {
                        // A list that is present is read through: the first six hold 16 values,
                        // the rest 64, each a delta on the last until one makes the next scale 0.
                        if (reader.ReadUnsignedBits(1) == 1)
                        {
                            // The list ends early once a delta brings the scale to 0; for example,
                            // starting from 8, a delta of -8 gives (8 - 8 + 256) % 256 = 0.
                            for (int j = 0, scale = 8; j < (i < 6 ? 16 : 64) && scale != 0; j++)
                                scale = (scale + reader.ReadSignedGolomb() + 256) % 256;
                        }
                    }
                }
            }
            log2MaxFrameNumMinus4 = reader.ReadUnsignedGolomb();
            uint pic_order_cnt_type = reader.ReadUnsignedGolomb();
            if (pic_order_cnt_type == 0)
            {
                log2MaxPicOrderCntLsbMinus4 = reader.ReadUnsignedGolomb();
            }
            else if (pic_order_cnt_type == 1)
            {
                deltaPicOrderAlwaysZeroFlag = reader.ReadUnsignedBits(1);
                offsetForNonRefPic = reader.ReadSignedGolomb();
                offsetForTopToBottomField = reader.ReadSignedGolomb();
                uint num_ref_frames_in_pic_order_cnt_cycle = reader.ReadUnsignedGolomb();
                // A count above 255 ends parsing here, so Width and Height stay 0.
                if (num_ref_frames_in_pic_order_cnt_cycle > 255)
                    return;
                for (int i = 0; i < num_ref_frames_in_pic_order_cnt_cycle; i++)
                {
                    // Each offset is read only to advance the reader, and only the last one is
                    // kept.
                    offset_for_ref_frame = reader.ReadSignedGolomb();
                }
            }
            maxNumRefFrames = reader.ReadUnsignedGolomb();
            gapsInFrameNumValueAllowedFlag = reader.ReadUnsignedBits(1);
            uint pic_width_in_mbs_minus1 = reader.ReadUnsignedGolomb();
            uint pic_height_in_map_units_minus1 = reader.ReadUnsignedGolomb();
            uint frame_mbs_only_flag = reader.ReadUnsignedBits(1);
            if (frame_mbs_only_flag == 0)
            {
                mbAdaptiveFrameFieldFlag = reader.ReadUnsignedBits(1);
            }
            direct8x8InferenceFlag = reader.ReadUnsignedBits(1);
            // The crop offsets default to zero so the size arithmetic below works when no cropping
            // is signalled.
            uint frame_cropping_flag = reader.ReadUnsignedBits(1);
            //initialize
            uint frame_crop_left_offset = 0;
            uint frame_crop_right_offset = 0;
            uint frame_crop_top_offset = 0;
            uint frame_crop_bottom_offset = 0;
            if (frame_cropping_flag == 1)
            {
                frame_crop_left_offset = reader.ReadUnsignedGolomb();
                frame_crop_right_offset = reader.ReadUnsignedGolomb();
                frame_crop_top_offset = reader.ReadUnsignedGolomb();
                frame_crop_bottom_offset = reader.ReadUnsignedGolomb();
            }
            uint vui_parameters_present_flag = reader.ReadUnsignedBits(1);
            if (vui_parameters_present_flag == 1)
            {
                ParseVui(reader);
            }
            // Sizes are worked out in ulong so that large Golomb values cannot overflow before the
            // checks.
            ulong fullWidth = ((ulong)pic_width_in_mbs_minus1 + 1) * 16;
            // When frame_mbs_only_flag is 0, map units are field pairs, so the height doubles; for
            // example, 67 with flag 1 gives 68 * 16 = 1088.
            ulong fullHeight = (2 - frame_mbs_only_flag) * ((ulong)pic_height_in_map_units_minus1 + 1) * 16;
            // Offsets count in units of two samples; for example, a bottom offset of 4 removes 8
            // rows and turns 1088 into 1080.
            ulong cropWidth = ((ulong)frame_crop_left_offset + frame_crop_right_offset) * 2;
            ulong cropHeight = ((ulong)frame_crop_top_offset + frame_crop_bottom_offset) * 2;
            // A crop as large as the whole frame, or larger, leaves Width and Height at 0.
            if (cropWidth >= fullWidth || cropHeight >= fullHeight)
                return;
            // Results that would not fit in a uint are also rejected, leaving both at 0.
            if (fullWidth - cropWidth > uint.MaxValue || fullHeight - cropHeight > uint.MaxValue)
                return;
            Width = (uint)(fullWidth - cropWidth);
            Height = (uint)(fullHeight - cropHeight);
        }

        /// <summary>
        /// Reads the VUI fields in order up to the timing block. The fixed-frame-rate flag is the
        /// last bit read.
        /// </summary>
        private void ParseVui(BitReader reader)
        {
            uint aspect_ratio_info_present_flag = reader.ReadUnsignedBits(1);
            if (aspect_ratio_info_present_flag == 1)
            {
                // Only the value 255 is followed by an explicit 16-bit width and height for the
                // sample aspect ratio.
                uint aspect_ratio_idc = reader.ReadUnsignedBits(8);
                if (aspect_ratio_idc == 255)
                {
                    sar_width = reader.ReadUnsignedBits(16);
                    sar_height = reader.ReadUnsignedBits(16);
                }
            }
            uint overscan_info_present_flag = reader.ReadUnsignedBits(1);
            if (overscan_info_present_flag == 1)
            {
                overscan_appropriate_flag = reader.ReadUnsignedBits(1);
            }
            uint video_signal_type_present_flag = reader.ReadUnsignedBits(1);
            if (video_signal_type_present_flag == 1)
            {
                video_format = reader.ReadUnsignedBits(3);
                video_full_range_flag = reader.ReadUnsignedBits(1);
                uint colour_description_present_flag = reader.ReadUnsignedBits(1);
                if (colour_description_present_flag == 1)
                {
                    colour_primaries = reader.ReadUnsignedBits(8);
                    transfer_characteristics = reader.ReadUnsignedBits(8);
                    matrix_coefficients = reader.ReadUnsignedBits(8);
                }
            }
            uint chroma_location_info_present_flag = reader.ReadUnsignedBits(1);
            if (chroma_location_info_present_flag == 1)
            {
                chroma_sample_loc_type_top_field = reader.ReadUnsignedGolomb();
                chroma_sample_loc_type_bottom_field = reader.ReadUnsignedGolomb();
            }

            // Without timing info, FrameRate stays 0 and FixedFrameRate stays false.
            uint timing_info_present_flag = reader.ReadUnsignedBits(1);
            if (timing_info_present_flag == 1)
            {
                numUnitsInTick = reader.ReadUnsignedBits(32);
                timeScale = reader.ReadUnsignedBits(32);
                // A frame lasts two ticks, so the frame rate is time_scale / (2 × num_units_in_tick).
                // For example, 1001 then 60000 gives about 29.97. A zero first value gives infinity
                // or NaN, not an exception.
                FrameRate = timeScale / (2.0 * numUnitsInTick);
                FixedFrameRate = reader.ReadUnsignedBits(1) == 1;
            }
        }

        /// <summary>
        /// Two instances are equal when their width, height and SPS ID match, whatever their
        /// profile, level or frame rate.
        /// </summary>
        public override bool Equals(object obj)
        {
            H264Sps other = obj as H264Sps;
            if (other == null)
                return false;
            if (Width != other.Width || Height != other.Height || SpsId != other.SpsId)
                return false;
            return true;
        }

        public override string ToString()
        {
            // Gives, for example, "1920x1080, 29.97002997003 fps fixed".
            return string.Format("{0}x{1}, {2} fps {3}", Width, Height, FrameRate, FixedFrameRate ? "fixed" : "variable");
        }
    }
}

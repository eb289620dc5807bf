/*
 * Describes H.264 video formats by profile, level and quality. From a profile and level it builds
 * the list of formats a peer can handle. GetSupportedVideoFormats looks up the limits for the
 * level in the static level table and uses them for any of the caller's limits that are zero. It
 * then emits one format for each listed resolution that fits the frame-size limit, with a
 * framerate taken from the decoding-speed limit. Supports compares formats by level and by profile
 * order.
 */
using System;
using System.Diagnostics.Contracts;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media.Video;

namespace Ozeki.Media.Codec.H264
{
    public class H264VideoFormat : VideoFormat
    {
        public H264Profile Profile { get; private set; }

        public Int32 Level { get; private set; }

        public VideoQuality Quality { get; private set; }

        public H264VideoFormat(H264Profile profile, Int32 level, double maxFramerate, int maxBitrate, VideoQuality quality, Resolution res) 
            :base (VideoType.H264, maxFramerate, res, maxBitrate)
        {
            this.Profile = profile;
            this.Level = level;
            this.Quality = quality;
            // The hash is computed once here from every identifying value, so Modify gets a fresh
            // hash by going through this constructor.
            this.hashCode = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", CodecType, Width, Height, (int)Profile, Level, MaxFramerate, MaxBitrate, Quality.ToString()).GetHashCode();
        }

        private static List<H264LevelProps> levelProps = new List<H264LevelProps>()
        {
            new H264LevelProps(10, 1485, 99, 64),
            new H264LevelProps(11, 3000, 396, 192),
            new H264LevelProps(12, 6000, 396, 384),
            new H264LevelProps(13, 11880, 396, 768),
            new H264LevelProps(20, 11880, 396, 2000),
            new H264LevelProps(21, 19800, 792, 4000),
            new H264LevelProps(22, 20250, 1620, 4000),
            new H264LevelProps(30, 40500, 1620, 10000),
            new H264LevelProps(31, 108000, 3600, 14000),
            new H264LevelProps(32, 216000, 5120, 20000),
            new H264LevelProps(40, 245760, 8192, 20000),
            new H264LevelProps(41, 245760, 8192, 50000),
            new H264LevelProps(42, 522240, 8704, 50000),
            new H264LevelProps(50, 589824, 22080, 135000),
            new H264LevelProps(51, 983040, 36864, 240000),
            new H264LevelProps(52, 2073600, 36864, 240000)
        };

        /// <summary>
        /// The list is not sorted by size, so GetSupportedVideoFormats returns formats in this
        /// order.
        /// </summary>
        private static List<Resolution> resolutions = new List<Resolution>()
        {
            new Resolution(128, 96),
            new Resolution(176, 144),
            new Resolution(256, 192),
            new Resolution(352, 240),
            new Resolution(352, 288),
            new Resolution(704, 480),
            new Resolution(704, 576),
            new Resolution(1408, 1152),
            new Resolution(528, 384),
            new Resolution(160, 120),
            new Resolution(320, 240),
            new Resolution(640, 480),
            new Resolution(800, 600),
            new Resolution(1280, 1024),
            new Resolution(1280, 720),
            new Resolution(1920, 1080)
        };

        public static List<VideoFormat> GetSupportedVideoFormats(H264Profile profile, int level, int maxBitrate, int maxFrameSize, int maxDecodingSpeed, VideoQuality quality)
        {
            int tmpMaxBitrate = maxBitrate;
            int tmpMaxFrameSize = maxFrameSize;
            int tmpMaxDecodingSpeed = maxDecodingSpeed;

            // Picks the highest table level not above the requested one, so a request for 25 uses
            // the row for 22. A level below 10 matches nothing, and the zero limits then stay
            // zero.
            H264LevelProps levelSetup = levelProps.Where(p => p.Level <= level).OrderByDescending(o => o.Level).FirstOrDefault();
            if (levelSetup != null)
            {
                // Zero means "take it from the level". The profile branches depend on the enum's
                // declaration order, and the table's bitrate values are scaled by 1000.
                if (tmpMaxBitrate == 0)
                {
                    if (profile <= H264Profile.Extended)
                        tmpMaxBitrate = levelSetup.MaxBitrateBase * 1000;
                    else if (profile <= H264Profile.High)
                        tmpMaxBitrate = levelSetup.MaxBitrateHigh * 1000;
                    else
                        tmpMaxBitrate = levelSetup.MaxBitrateHigh10 * 1000;
                }
                if (tmpMaxFrameSize == 0)
                    tmpMaxFrameSize = levelSetup.MaxFrameSize;
                if (tmpMaxDecodingSpeed == 0)
                    tmpMaxDecodingSpeed = levelSetup.MaxDecodingSpeed;
            }

            List<VideoFormat> additionalFormats = new List<VideoFormat>();

            foreach (var r in resolutions)
            {
                // Counts 16x16 macroblocks: 352x288 gives 101376 / 256 = 396.
                int macroblocks = r.Height * r.Width / 16 / 16;
                if (macroblocks <= tmpMaxFrameSize)
                {
                    // The framerate is the decoding speed divided by the frame's macroblocks. A
                    // speed of 11880 at 396 macroblocks gives 30. The requested level is stored,
                    // not the matched table level.
                    additionalFormats.Add(new H264VideoFormat(profile, level, (double)tmpMaxDecodingSpeed / macroblocks, tmpMaxBitrate, quality, r));
                }
            }

            // This happens when no resolution fits, for example when the frame-size limit is still
            // zero. The caller then gets a single plain format with no resolution and zero rates,
            // never an empty list.
            if (additionalFormats.Count == 0)
                additionalFormats.Add(new VideoFormat(VideoType.H264, 0, null, 0));

            return additionalFormats;
        }


        public override int GetHashCode()
        {
            return this.hashCode;
        }
        
        /// <summary>
        /// Non-H264 formats pass once the base check does; for H264 a zero level or Unknown profile
        /// counts as unspecified, otherwise both must be at least this format's.
        /// </summary>
        public override bool Supports(VideoFormat format)
        {
            if (!base.Supports(format))
                return false;

            H264VideoFormat h264Format = format as H264VideoFormat;

            if (h264Format == null)
                return true;

            // A candidate of level 31 fails against this level 40. A candidate of level 0 passes.
            if (h264Format.Level != 0 && h264Format.Level < this.Level)
                return false;

            if(h264Format.Profile != H264Profile.Unknown && h264Format.Profile < this.Profile)
                return false;

            return true;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}x{2}@{3}FPS Bitrate {4} Profile {5} Level {6}",
                CodecType, Width, Height, MaxFramerate, MaxBitrate, Profile, Level);
        }

        public override VideoFormat Modify(Resolution resolution, double framerate, int bitrate)
        {
            // Only the resolution, framerate and bitrate change. Profile, level and quality are
            // carried over.
            return new H264VideoFormat(this.Profile, this.Level, framerate, bitrate, this.Quality, resolution);
        }
    }
}

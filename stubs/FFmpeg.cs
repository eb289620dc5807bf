// Stand-in part of the native codec layer (Ozeki.IPPWrapper.NativeAPI), which is the maker's own
// native library and cannot be had: the few calls of FFmpeg's libavcodec and libavutil that the
// replacement hands its FFmpeg codecs on to, bound by hand for Debian's libavcodec59.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ozeki.IPPWrapper
{
    /// <summary>
    /// One opened libavcodec encoder or decoder. Field offsets are those of libavcodec59 and
    /// libavutil57 on 64-bit systems.
    /// </summary>
    internal sealed class FFmpegCodec : IDisposable
    {
        private const string AvCodec = "libavcodec.so.59";
        private const string AvUtil = "libavutil.so.57";

        internal const int FrameWidth = 104, FrameHeight = 108, FrameSamples = 112, FrameFormat = 116, FramePts = 136;
        private const int FrameSampleRate = 208, FrameChannelLayout = 216, FrameChannels = 380, FrameChLayout = 448;
        private const int PacketData = 24, PacketSize = 32;
        private const int ContextBitRate = 56, ContextExtradata = 88, ContextTimeBase = 100, ContextWidth = 116, ContextHeight = 120,
                          ContextPixFmt = 136, ContextSampleRate = 352, ContextSampleFmt = 360, ContextFramerate = 712;

        internal const int PixFmtYuv420p = 0, PixFmtBgr24 = 3, SampleFmtS16 = 1;

        [DllImport(AvCodec)] private static extern IntPtr avcodec_find_encoder_by_name(string name);
        [DllImport(AvCodec)] private static extern IntPtr avcodec_find_decoder_by_name(string name);
        [DllImport(AvCodec)] private static extern IntPtr avcodec_alloc_context3(IntPtr codec);
        [DllImport(AvCodec)] private static extern int avcodec_open2(IntPtr context, IntPtr codec, ref IntPtr options);
        [DllImport(AvCodec)] private static extern void avcodec_free_context(ref IntPtr context);
        [DllImport(AvCodec)] private static extern int avcodec_send_frame(IntPtr context, IntPtr frame);
        [DllImport(AvCodec)] private static extern int avcodec_receive_packet(IntPtr context, IntPtr packet);
        [DllImport(AvCodec)] private static extern int avcodec_send_packet(IntPtr context, IntPtr packet);
        [DllImport(AvCodec)] private static extern int avcodec_receive_frame(IntPtr context, IntPtr frame);
        [DllImport(AvCodec)] private static extern IntPtr av_packet_alloc();
        [DllImport(AvCodec)] private static extern void av_packet_free(ref IntPtr packet);
        [DllImport(AvCodec)] private static extern void av_packet_unref(IntPtr packet);
        [DllImport(AvCodec)] private static extern int av_new_packet(IntPtr packet, int size);
        [DllImport(AvUtil)] private static extern IntPtr av_frame_alloc();
        [DllImport(AvUtil)] private static extern void av_frame_free(ref IntPtr frame);
        [DllImport(AvUtil)] private static extern void av_frame_unref(IntPtr frame);
        [DllImport(AvUtil)] private static extern int av_frame_get_buffer(IntPtr frame, int align);
        [DllImport(AvUtil)] private static extern int av_opt_set(IntPtr obj, string name, string value, int flags);
        [DllImport(AvUtil)] private static extern void av_channel_layout_default(IntPtr layout, int channels);
        [DllImport(AvUtil)] private static extern IntPtr av_malloc(UIntPtr size);

        [DllImport(AvUtil)] private static extern void av_log_set_level(int level);

        private IntPtr context;
        private IntPtr frame = av_frame_alloc();

        static FFmpegCodec()
        {
            av_log_set_level(16);
        }
        private IntPtr packet = av_packet_alloc();
        private long pts;

        private FFmpegCodec(IntPtr codec, Action<IntPtr> setUp)
        {
            if (codec == IntPtr.Zero)
                throw new InvalidOperationException("FFmpeg codec not found");
            context = avcodec_alloc_context3(codec);
            setUp(context);
            IntPtr options = IntPtr.Zero;
            if (avcodec_open2(context, codec, ref options) < 0)
            {
                Dispose();
                throw new InvalidOperationException("FFmpeg codec cannot be opened");
            }
        }

        /// <summary>
        /// The frame rate the codec knows of the stream; 0 when it knows none.
        /// </summary>
        public double FrameRate
        {
            get
            {
                int num = Marshal.ReadInt32(context, ContextFramerate), den = Marshal.ReadInt32(context, ContextFramerate + 4);
                return num > 0 && den > 0 ? (double)num / den : 0;
            }
        }

        /// <summary>
        /// An encoder of mono 16-bit audio.
        /// </summary>
        public static FFmpegCodec AudioEncoder(string name, int sampleRate, int bitrate)
        {
            return new FFmpegCodec(avcodec_find_encoder_by_name(name), c =>
            {
                Marshal.WriteInt32(c, ContextSampleRate, sampleRate);
                Marshal.WriteInt32(c, ContextSampleFmt, SampleFmtS16);
                Marshal.WriteInt64(c, ContextBitRate, bitrate);
                av_opt_set(c, "ch_layout", "mono", 0);
            });
        }

        /// <summary>
        /// An encoder of YUV 4:2:0 pictures; options are libavcodec option names and values.
        /// </summary>
        public static FFmpegCodec VideoEncoder(string name, int width, int height, double frameRate, int bitrate, IDictionary<string, string> options)
        {
            return new FFmpegCodec(avcodec_find_encoder_by_name(name), c =>
            {
                Marshal.WriteInt32(c, ContextWidth, width);
                Marshal.WriteInt32(c, ContextHeight, height);
                Marshal.WriteInt32(c, ContextPixFmt, PixFmtYuv420p);
                Marshal.WriteInt32(c, ContextTimeBase, 1000);
                Marshal.WriteInt32(c, ContextTimeBase + 4, (int)Math.Round(frameRate * 1000));
                Marshal.WriteInt64(c, ContextBitRate, bitrate);
                foreach (var option in options)
                    av_opt_set(c, option.Key, option.Value, 1);
            });
        }

        /// <summary>
        /// A decoder; the extradata (a codec's stream headers) may be null. Audio is mono.
        /// </summary>
        public static FFmpegCodec Decoder(string name, byte[] extradata)
        {
            return new FFmpegCodec(avcodec_find_decoder_by_name(name), c =>
            {
                av_opt_set(c, "ch_layout", "mono", 0);
                // H.264 comes a NAL unit at a time: a picture of several slices is put together
                // from its pieces.
                if (name == "h264")
                    av_opt_set(c, "flags2", "+chunks", 0);
                if (extradata == null)
                    return;
                IntPtr data = av_malloc((UIntPtr)(extradata.Length + 64));
                Marshal.Copy(extradata, 0, data, extradata.Length);
                Marshal.Copy(new byte[64], 0, data + extradata.Length, 64);
                Marshal.WriteIntPtr(c, ContextExtradata, data);
                Marshal.WriteInt32(c, ContextExtradata + 8, extradata.Length);
            });
        }

        /// <summary>
        /// Encodes mono 16-bit samples; gives the packets that come out.
        /// </summary>
        public List<byte[]> EncodeAudio(byte[] pcm)
        {
            Marshal.WriteInt32(frame, FrameSamples, pcm.Length / 2);
            Marshal.WriteInt32(frame, FrameFormat, SampleFmtS16);
            Marshal.WriteInt32(frame, FrameSampleRate, Marshal.ReadInt32(context, ContextSampleRate));
            Marshal.WriteInt64(frame, FrameChannelLayout, 4);
            Marshal.WriteInt32(frame, FrameChannels, 1);
            av_channel_layout_default(frame + FrameChLayout, 1);
            return Encode(f => Marshal.Copy(pcm, 0, Marshal.ReadIntPtr(f), pcm.Length));
        }

        /// <summary>
        /// Encodes a picture of 3 bytes per pixel (blue, green, red); gives the packets that
        /// come out.
        /// </summary>
        public List<byte[]> EncodePicture(int width, int height, byte[] bgr, Scaler scaler)
        {
            Marshal.WriteInt32(frame, FrameWidth, width);
            Marshal.WriteInt32(frame, FrameHeight, height);
            Marshal.WriteInt32(frame, FrameFormat, PixFmtYuv420p);
            return Encode(f => scaler.FromBgr(bgr, width, height, f));
        }

        private List<byte[]> Encode(Action<IntPtr> fill)
        {
            var packets = new List<byte[]>();
            if (av_frame_get_buffer(frame, 0) < 0)
                return packets;
            fill(frame);
            Marshal.WriteInt64(frame, FramePts, pts++);
            int status = avcodec_send_frame(context, frame);
            av_frame_unref(frame);
            if (status < 0)
                return packets;
            while (avcodec_receive_packet(context, packet) == 0)
            {
                var data = new byte[Marshal.ReadInt32(packet, PacketSize)];
                Marshal.Copy(Marshal.ReadIntPtr(packet, PacketData), data, 0, data.Length);
                packets.Add(data);
                av_packet_unref(packet);
            }
            return packets;
        }

        /// <summary>
        /// Decodes one packet; the callback gets each frame that comes out.
        /// </summary>
        public void Decode(byte[] data, Action<IntPtr> received)
        {
            if (av_new_packet(packet, data.Length) < 0)
                return;
            Marshal.Copy(data, 0, Marshal.ReadIntPtr(packet, PacketData), data.Length);
            int status = avcodec_send_packet(context, packet);
            av_packet_unref(packet);
            if (status < 0)
                return;
            while (avcodec_receive_frame(context, frame) == 0)
                received(frame);
        }

        /// <summary>
        /// Decodes mono 16-bit audio.
        /// </summary>
        public byte[] DecodeAudio(byte[] data)
        {
            var pcm = new List<byte>();
            Decode(data, f =>
            {
                var samples = new byte[Marshal.ReadInt32(f, FrameSamples) * 2];
                Marshal.Copy(Marshal.ReadIntPtr(f), samples, 0, samples.Length);
                pcm.AddRange(samples);
            });
            return pcm.ToArray();
        }

        public void Dispose()
        {
            if (context != IntPtr.Zero)
                avcodec_free_context(ref context);
            if (frame != IntPtr.Zero)
                av_frame_free(ref frame);
            if (packet != IntPtr.Zero)
                av_packet_free(ref packet);
        }
    }

    /// <summary>
    /// Converts pictures between 3 bytes per pixel (blue, green, red) and the planes of a
    /// libavutil frame, through libswscale.
    /// </summary>
    internal sealed class Scaler : IDisposable
    {
        private const string SwScale = "libswscale.so.6";
        private const int Bilinear = 2;

        [DllImport(SwScale)] private static extern IntPtr sws_getCachedContext(IntPtr context, int srcW, int srcH, int srcFormat, int dstW, int dstH, int dstFormat, int flags, IntPtr srcFilter, IntPtr dstFilter, IntPtr param);
        [DllImport(SwScale)] private static extern int sws_scale(IntPtr context, IntPtr[] src, int[] srcStride, int srcSliceY, int srcSliceH, IntPtr[] dst, int[] dstStride);
        [DllImport(SwScale)] private static extern void sws_freeContext(IntPtr context);

        private IntPtr context;

        /// <summary>
        /// Fills the planes of the frame from the picture.
        /// </summary>
        public void FromBgr(byte[] bgr, int width, int height, IntPtr frame)
        {
            context = sws_getCachedContext(context, width, height, FFmpegCodec.PixFmtBgr24, width, height, Marshal.ReadInt32(frame, FFmpegCodec.FrameFormat), Bilinear, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            GCHandle pinned = GCHandle.Alloc(bgr, GCHandleType.Pinned);
            try
            {
                sws_scale(context, new[] { pinned.AddrOfPinnedObject() }, new[] { width * 3 }, 0, height, Planes(frame), Strides(frame));
            }
            finally
            {
                pinned.Free();
            }
        }

        /// <summary>
        /// Gives the picture of the frame.
        /// </summary>
        public byte[] ToBgr(IntPtr frame)
        {
            int width = Marshal.ReadInt32(frame, FFmpegCodec.FrameWidth), height = Marshal.ReadInt32(frame, FFmpegCodec.FrameHeight);
            context = sws_getCachedContext(context, width, height, Marshal.ReadInt32(frame, FFmpegCodec.FrameFormat), width, height, FFmpegCodec.PixFmtBgr24, Bilinear, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            var bgr = new byte[width * height * 3];
            GCHandle pinned = GCHandle.Alloc(bgr, GCHandleType.Pinned);
            try
            {
                sws_scale(context, Planes(frame), Strides(frame), 0, height, new[] { pinned.AddrOfPinnedObject() }, new[] { width * 3 });
            }
            finally
            {
                pinned.Free();
            }
            return bgr;
        }

        private static IntPtr[] Planes(IntPtr frame)
        {
            var planes = new IntPtr[8];
            Marshal.Copy(frame, planes, 0, 8);
            return planes;
        }

        private static int[] Strides(IntPtr frame)
        {
            var strides = new int[8];
            Marshal.Copy(frame + 64, strides, 0, 8);
            return strides;
        }

        public void Dispose()
        {
            sws_freeContext(context);
            context = IntPtr.Zero;
        }
    }
}

// Stand-in for the speech codec calls of Ozeki.IPPWrapper.NativeAPI, the maker's own native codec
// library, which cannot be had. GSM 06.10 hands on to Debian's libgsm1, G.726 to libspandsp2,
// G.729 to libbcg729-0 and G.723.1 to FFmpeg's libavcodec. G.728 and iLBC have no served
// implementation: for them a plain stand-in gives frames of the codec's real sizes, computed from
// the input, and decodes them back to PCM of the right length.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.IPPWrapper
{
    internal static partial class NativeAPI
    {
        public static int CreateG723(out IntPtr instance, int bitrate)
        {
            return Create(out instance, () => new G723Codec(bitrate));
        }

        public static int CreateG726(out IntPtr instance, int bitrate)
        {
            return Create(out instance, () => new G726Codec(bitrate));
        }

        public static int CreateG728(out IntPtr instance)
        {
            return Create(out instance, () => new PlainSpeechCodec(80, 20));
        }

        public static int CreateG729(out IntPtr instance)
        {
            return Create(out instance, () => new G729Codec());
        }

        public static int CreateGSM(out IntPtr instance)
        {
            return Create(out instance, () => new GsmCodec());
        }

        /// <summary>
        /// Encodes one frame of 16-bit PCM; 0 on success.
        /// </summary>
        public static int SpeechCodecEncode(IntPtr instance, byte[] data, int length, out IntPtr output, out int outputSize)
        {
            SpeechCodec codec = Get<SpeechCodec>(instance);
            return codec.Output(codec.Encode(Take(data, length)), out output, out outputSize);
        }

        /// <summary>
        /// Decodes one frame into 16-bit PCM; 0 on success.
        /// </summary>
        public static int SpeechCodecDecode(IntPtr instance, byte[] data, int length, out IntPtr output, out int outputSize)
        {
            SpeechCodec codec = Get<SpeechCodec>(instance);
            return codec.Output(codec.Decode(Take(data, length)), out output, out outputSize);
        }

        public static void ReleaseSpeechCodec(IntPtr instance)
        {
            Release(instance);
        }

        /// <summary>
        /// iLBC in 20 or 30 ms mode: 160 samples into 38 bytes, or 240 samples into 50 bytes.
        /// </summary>
        public static int CreateiLBCCodec(out IntPtr instance, int mode)
        {
            return Create(out instance, () => mode == 20 ? new PlainSpeechCodec(160, 38) : new PlainSpeechCodec(240, 50));
        }

        /// <summary>
        /// Encodes whole frames of samples; gives the encoded length in bytes, 0 on failure.
        /// </summary>
        public static int ILBCEncode(IntPtr instance, short[] samples, out IntPtr output)
        {
            var codec = Get<PlainSpeechCodec>(instance);
            int size;
            codec.Output(codec.Encode(Converters.ToByteArray(samples)), out output, out size);
            return size;
        }

        /// <summary>
        /// Decodes whole frames; gives the number of samples, 0 on failure.
        /// </summary>
        public static int ILBCDecode(IntPtr instance, byte[] data, int length, out IntPtr output)
        {
            var codec = Get<PlainSpeechCodec>(instance);
            int size;
            codec.Output(codec.Decode(Take(data, length)), out output, out size);
            return size / 2;
        }

        public static void ReleaseiLBCCodec(IntPtr instance)
        {
            Release(instance);
        }

        private static int Create(out IntPtr instance, Func<SpeechCodec> create)
        {
            try
            {
                instance = GCHandle.ToIntPtr(GCHandle.Alloc(create()));
                return 0;
            }
            catch (Exception)
            {
                instance = IntPtr.Zero;
                return 1;
            }
        }

        private static T Get<T>(IntPtr instance)
        {
            return (T)GCHandle.FromIntPtr(instance).Target;
        }

        private static void Release(IntPtr instance)
        {
            if (instance == IntPtr.Zero)
                return;
            GCHandle handle = GCHandle.FromIntPtr(instance);
            ((IDisposable)handle.Target).Dispose();
            handle.Free();
        }

        private static byte[] Take(byte[] data, int length)
        {
            var result = new byte[length];
            Buffer.BlockCopy(data, 0, result, 0, length);
            return result;
        }
    }

    /// <summary>
    /// A native buffer that holds the last result handed out; it stays valid until the next.
    /// </summary>
    internal sealed class NativeBuffer : IDisposable
    {
        private IntPtr buffer;
        private int bufferSize;

        /// <summary>
        /// Copies the result into the buffer; 0 on success, 1 for a null or empty result.
        /// </summary>
        public int Output(byte[] result, out IntPtr output, out int outputSize)
        {
            output = IntPtr.Zero;
            outputSize = 0;
            if (result == null || result.Length == 0)
                return 1;
            if (bufferSize < result.Length)
            {
                Marshal.FreeHGlobal(buffer);
                buffer = Marshal.AllocHGlobal(result.Length);
                bufferSize = result.Length;
            }
            Marshal.Copy(result, 0, buffer, result.Length);
            output = buffer;
            outputSize = result.Length;
            return 0;
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(buffer);
            buffer = IntPtr.Zero;
            bufferSize = 0;
        }
    }

    /// <summary>
    /// A speech codec of fixed frames; Encode and Decode give null for input they cannot code.
    /// </summary>
    internal abstract class SpeechCodec : IDisposable
    {
        private readonly NativeBuffer buffer = new NativeBuffer();

        public abstract byte[] Encode(byte[] pcm);
        public abstract byte[] Decode(byte[] data);

        public int Output(byte[] result, out IntPtr output, out int outputSize)
        {
            return buffer.Output(result, out output, out outputSize);
        }

        protected static short[] Samples(byte[] pcm)
        {
            var samples = new short[pcm.Length / 2];
            Buffer.BlockCopy(pcm, 0, samples, 0, samples.Length * 2);
            return samples;
        }

        public virtual void Dispose()
        {
            buffer.Dispose();
        }
    }

    /// <summary>
    /// GSM 06.10 full rate through libgsm: 160 samples into 33 bytes.
    /// </summary>
    internal sealed class GsmCodec : SpeechCodec
    {
        [DllImport("libgsm.so.1")] private static extern IntPtr gsm_create();
        [DllImport("libgsm.so.1")] private static extern void gsm_destroy(IntPtr gsm);
        [DllImport("libgsm.so.1")] private static extern void gsm_encode(IntPtr gsm, short[] source, byte[] frame);
        [DllImport("libgsm.so.1")] private static extern int gsm_decode(IntPtr gsm, byte[] frame, short[] target);

        private readonly IntPtr encoder = gsm_create();
        private readonly IntPtr decoder = gsm_create();

        public override byte[] Encode(byte[] pcm)
        {
            if (pcm.Length != 320)
                return null;
            var frame = new byte[33];
            gsm_encode(encoder, Samples(pcm), frame);
            return frame;
        }

        public override byte[] Decode(byte[] data)
        {
            var samples = new short[160];
            if (data.Length != 33 || gsm_decode(decoder, data, samples) != 0)
                return null;
            return Converters.ToByteArray(samples);
        }

        public override void Dispose()
        {
            gsm_destroy(encoder);
            gsm_destroy(decoder);
            base.Dispose();
        }
    }

    /// <summary>
    /// G.726 at 16, 24, 32 or 40 kbit/s through spandsp, with the codes packed as RTP carries
    /// them.
    /// </summary>
    internal sealed class G726Codec : SpeechCodec
    {
        private const string SpanDsp = "libspandsp.so.2";
        private const int EncodingLinear = 0, PackingRight = 2;

        [DllImport(SpanDsp)] private static extern IntPtr g726_init(IntPtr state, int bitRate, int extCoding, int packing);
        [DllImport(SpanDsp)] private static extern int g726_free(IntPtr state);
        [DllImport(SpanDsp)] private static extern int g726_encode(IntPtr state, byte[] g726Data, short[] amp, int len);
        [DllImport(SpanDsp)] private static extern int g726_decode(IntPtr state, short[] amp, byte[] g726Data, int g726Bytes);

        private readonly IntPtr encoder;
        private readonly IntPtr decoder;
        private readonly int bitsPerSample;

        public G726Codec(int bitrate)
        {
            bitsPerSample = bitrate / 8000;
            encoder = g726_init(IntPtr.Zero, bitrate, EncodingLinear, PackingRight);
            decoder = g726_init(IntPtr.Zero, bitrate, EncodingLinear, PackingRight);
        }

        public override byte[] Encode(byte[] pcm)
        {
            short[] samples = Samples(pcm);
            if (samples.Length % 8 != 0)
                return null;
            var data = new byte[samples.Length * bitsPerSample / 8];
            int size = g726_encode(encoder, data, samples, samples.Length);
            return size == data.Length ? data : null;
        }

        public override byte[] Decode(byte[] data)
        {
            if (data.Length % bitsPerSample != 0)
                return null;
            var samples = new short[data.Length * 8 / bitsPerSample];
            Array.Resize(ref samples, g726_decode(decoder, samples, data, data.Length));
            return Converters.ToByteArray(samples);
        }

        public override void Dispose()
        {
            g726_free(encoder);
            g726_free(decoder);
            base.Dispose();
        }
    }

    /// <summary>
    /// G.729 through bcg729: 80 samples into 10 bytes.
    /// </summary>
    internal sealed class G729Codec : SpeechCodec
    {
        private const string Bcg729 = "libbcg729.so.0";

        [DllImport(Bcg729)] private static extern IntPtr initBcg729EncoderChannel(byte enableVad);
        [DllImport(Bcg729)] private static extern void closeBcg729EncoderChannel(IntPtr context);
        [DllImport(Bcg729)] private static extern void bcg729Encoder(IntPtr context, short[] inputFrame, byte[] bitStream, out byte bitStreamLength);
        [DllImport(Bcg729)] private static extern IntPtr initBcg729DecoderChannel();
        [DllImport(Bcg729)] private static extern void closeBcg729DecoderChannel(IntPtr context);
        [DllImport(Bcg729)] private static extern void bcg729Decoder(IntPtr context, byte[] bitStream, byte bitStreamLength, byte frameErasureFlag, byte sidFrameFlag, byte rfc3389PayloadFlag, short[] signal);

        private readonly IntPtr encoder = initBcg729EncoderChannel(0);
        private readonly IntPtr decoder = initBcg729DecoderChannel();

        public override byte[] Encode(byte[] pcm)
        {
            if (pcm.Length != 160)
                return null;
            var frame = new byte[10];
            byte length;
            bcg729Encoder(encoder, Samples(pcm), frame, out length);
            return length == 10 ? frame : null;
        }

        public override byte[] Decode(byte[] data)
        {
            if (data.Length != 10)
                return null;
            var samples = new short[80];
            bcg729Decoder(decoder, data, 10, 0, 0, 0, samples);
            return Converters.ToByteArray(samples);
        }

        public override void Dispose()
        {
            closeBcg729EncoderChannel(encoder);
            closeBcg729DecoderChannel(decoder);
            base.Dispose();
        }
    }

    /// <summary>
    /// G.723.1 through libavcodec: 240 samples into a 24-byte frame at 6.3 kbit/s. Decoding
    /// takes any number of frames, each sized by the rate bits of its first byte.
    /// </summary>
    internal sealed class G723Codec : SpeechCodec
    {
        private static readonly int[] FrameSizes = { 24, 20, 4, 1 };

        private readonly FFmpegCodec encoder;
        private readonly FFmpegCodec decoder;

        public G723Codec(int bitrate)
        {
            encoder = FFmpegCodec.AudioEncoder("g723_1", 8000, bitrate);
            decoder = FFmpegCodec.Decoder("g723_1", null);
        }

        public override byte[] Encode(byte[] pcm)
        {
            if (pcm.Length != 480)
                return null;
            List<byte[]> packets = encoder.EncodeAudio(pcm);
            return packets.Count == 0 ? null : packets[0];
        }

        public override byte[] Decode(byte[] data)
        {
            var pcm = new List<byte>();
            for (int offset = 0; offset < data.Length;)
            {
                int size = FrameSizes[data[offset] & 3];
                if (offset + size > data.Length)
                    break;
                var frame = new byte[size];
                Buffer.BlockCopy(data, offset, frame, 0, size);
                pcm.AddRange(decoder.DecodeAudio(frame));
                offset += size;
            }
            return pcm.ToArray();
        }

        public override void Dispose()
        {
            encoder.Dispose();
            decoder.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// Plain stand-in for a codec with no served implementation (G.728, iLBC). Each frame of
    /// samples becomes a frame of the codec's size: every byte holds the mean of its share of the
    /// samples, as a signed 8-bit value; decoding spreads each byte back over its share.
    /// </summary>
    internal sealed class PlainSpeechCodec : SpeechCodec
    {
        private readonly int frameSamples;
        private readonly int frameBytes;

        public PlainSpeechCodec(int frameSamples, int frameBytes)
        {
            this.frameSamples = frameSamples;
            this.frameBytes = frameBytes;
        }

        public override byte[] Encode(byte[] pcm)
        {
            short[] samples = Samples(pcm);
            if (samples.Length == 0 || samples.Length % frameSamples != 0)
                return null;
            int frames = samples.Length / frameSamples;
            var data = new byte[frames * frameBytes];
            for (int i = 0; i < data.Length; i++)
            {
                int first = Share(i), last = Share(i + 1);
                int sum = 0;
                for (int j = first; j < last; j++)
                    sum += samples[j];
                data[i] = (byte)(sbyte)((sum / (last - first)) >> 8);
            }
            return data;
        }

        public override byte[] Decode(byte[] data)
        {
            if (data.Length == 0 || data.Length % frameBytes != 0)
                return null;
            var samples = new short[data.Length / frameBytes * frameSamples];
            for (int i = 0; i < data.Length; i++)
                for (int j = Share(i); j < Share(i + 1); j++)
                    samples[j] = (short)((sbyte)data[i] << 8);
            return Converters.ToByteArray(samples);
        }

        /// <summary>
        /// The first sample of the given byte's share.
        /// </summary>
        private int Share(int byteIndex)
        {
            int frame = byteIndex / frameBytes;
            return frame * frameSamples + byteIndex % frameBytes * frameSamples / frameBytes;
        }
    }
}

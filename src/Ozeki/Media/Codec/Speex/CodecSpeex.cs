/*
 * Turns 16-bit samples into Speex packets and back through libspeex, at one of three sample rates.
 * The constructor picks the Speex mode from the rate, creates one encoder state, one decoder state
 * and two native bit buffers, and reads the frame size and bitrate from the encoder. Encode packs
 * the whole frames of one call into one packet, and Decode reads frames from a packet until its
 * bits run out or decoding fails. Both share one lock because the native states and buffers are
 * reused across calls, and Dispose releases them once.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Media.Codec.Speex
{
    /// <summary>
    /// Speex in narrowband (8 kHz), wideband (16 kHz) or ultra-wideband (32 kHz) mode, through
    /// Debian's libspeex1. The frames of one call are packed into one bit stream.
    /// </summary>
    public class CodecSpeex : AudioCodecBase
    {
        private const string LibSpeex = "libspeex.so.1";
        /// <summary>
        /// These are the speex_encoder_ctl request codes as speex.h defines them; quality 8 is on
        /// the library's 0 to 10 scale.
        /// </summary>
        private const int SetQuality = 4, GetFrameSize = 3, GetBitrate = 19, Quality = 8;
        /// <summary>
        /// Each native bit-stream state lives in this many bytes of unmanaged memory, which
        /// speex_bits_init sets up.
        /// </summary>
        private const int BitsSize = 128;

        [DllImport(LibSpeex)] private static extern IntPtr speex_lib_get_mode(int mode);
        [DllImport(LibSpeex)] private static extern IntPtr speex_encoder_init(IntPtr mode);
        [DllImport(LibSpeex)] private static extern void speex_encoder_destroy(IntPtr state);
        [DllImport(LibSpeex)] private static extern int speex_encoder_ctl(IntPtr state, int request, ref int value);
        [DllImport(LibSpeex)] private static extern int speex_encode_int(IntPtr state, short[] input, IntPtr bits);
        [DllImport(LibSpeex)] private static extern IntPtr speex_decoder_init(IntPtr mode);
        [DllImport(LibSpeex)] private static extern void speex_decoder_destroy(IntPtr state);
        [DllImport(LibSpeex)] private static extern int speex_decode_int(IntPtr state, IntPtr bits, short[] output);
        [DllImport(LibSpeex)] private static extern void speex_bits_init(IntPtr bits);
        [DllImport(LibSpeex)] private static extern void speex_bits_destroy(IntPtr bits);
        [DllImport(LibSpeex)] private static extern void speex_bits_reset(IntPtr bits);
        [DllImport(LibSpeex)] private static extern int speex_bits_write(IntPtr bits, byte[] data, int maxLength);
        [DllImport(LibSpeex)] private static extern void speex_bits_read_from(IntPtr bits, byte[] data, int length);
        [DllImport(LibSpeex)] private static extern int speex_bits_remaining(IntPtr bits);

        private readonly IntPtr encoder;
        private readonly IntPtr decoder;
        private readonly IntPtr encoderBits = Marshal.AllocHGlobal(BitsSize);
        private readonly IntPtr decoderBits = Marshal.AllocHGlobal(BitsSize);
        private readonly int frameSize;
        private readonly object sync = new object();
        private bool disposed;

        /// <param name="sampleRate">8000, 16000 or 32000.</param>
        public CodecSpeex(int sampleRate)
            : base(PayloadTypeOf(sampleRate), "speex", sampleRate, 0)
        {
            // Any rate other than 8000 or 16000 selects mode 2, ultra-wideband, and PayloadTypeOf
            // must make the same choice.
            IntPtr mode = speex_lib_get_mode(sampleRate == 8000 ? 0 : sampleRate == 16000 ? 1 : 2);
            encoder = speex_encoder_init(mode);
            decoder = speex_decoder_init(mode);
            int quality = Quality, value = 0;
            speex_encoder_ctl(encoder, SetQuality, ref quality);
            // This is the number of samples per frame, fixed by the mode; Encode and Decode size
            // their frame arrays by it.
            speex_encoder_ctl(encoder, GetFrameSize, ref frameSize);
            speex_encoder_ctl(encoder, GetBitrate, ref value);
            Bitrate = value;
            speex_bits_init(encoderBits);
            speex_bits_init(decoderBits);
        }

        private static CodecPayloadType PayloadTypeOf(int sampleRate)
        {
            return sampleRate == 8000 ? CodecPayloadType.Speex_Narrowband :
                   sampleRate == 16000 ? CodecPayloadType.Speex_Wideband : CodecPayloadType.Speex_Ultrawideband;
        }

        /// <summary>
        /// Encodes the whole frames of the data; a partial frame at the end is left out.
        /// </summary>
        public override byte[] Encode(byte[] data)
        {
            short[] samples = Ozeki.Common.Converters.ToShortArray(data);
            var frame = new short[frameSize];
            lock (sync)
            {
                // Resetting makes each packet hold only this call's frames; with frameSize 160 and
                // 350 samples, two frames are encoded and the last 30 samples are dropped.
                speex_bits_reset(encoderBits);
                for (int offset = 0; offset + frameSize <= samples.Length; offset += frameSize)
                {
                    Array.Copy(samples, offset, frame, 0, frameSize);
                    speex_encode_int(encoder, frame, encoderBits);
                }
                var encoded = new byte[samples.Length * 2 + 16];
                // speex_bits_write returns the number of bytes it wrote, and the array is cut to
                // that length.
                int length = speex_bits_write(encoderBits, encoded, encoded.Length);
                Array.Resize(ref encoded, length);
                return encoded;
            }
        }

        public override byte[] Decode(byte[] data)
        {
            var pcm = new System.Collections.Generic.List<byte>();
            var frame = new short[frameSize];
            lock (sync)
            {
                // Loads the packet into the decoder's bit buffer, replacing what it held before.
                speex_bits_read_from(decoderBits, data, data.Length);
                // The loop stops when no bits remain or when speex_decode_int returns nonzero,
                // which it does at the end of the stream or on corrupt data.
                while (speex_bits_remaining(decoderBits) > 0 && speex_decode_int(decoder, decoderBits, frame) == 0)
                    pcm.AddRange(Ozeki.Common.Converters.ToByteArray(frame));
            }
            return pcm.ToArray();
        }

        public override void Dispose()
        {
            lock (sync)
            {
                // The flag makes a second Dispose return at once, so the native states are not
                // destroyed twice.
                if (disposed)
                    return;
                disposed = true;
                speex_encoder_destroy(encoder);
                speex_decoder_destroy(decoder);
                // The bit states are destroyed before their memory is freed, since destroying them
                // works on that memory.
                speex_bits_destroy(encoderBits);
                speex_bits_destroy(decoderBits);
                Marshal.FreeHGlobal(encoderBits);
                Marshal.FreeHGlobal(decoderBits);
            }
        }
    }
}

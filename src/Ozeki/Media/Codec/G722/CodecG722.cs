/*
 * Encodes and decodes G.722 with NAudio's G722Codec, keeping one encoder state and one decoder
 * state for the object's whole life, both built for the bitrate given (0 meaning 64000). A single
 * lock puts every encode and decode call on the shared codec object in turn.
 */
using NAudio.Codecs;

namespace Ozeki.Media.Codec.G722
{
    /// <summary>
    /// G.722: 16 kHz PCM at 64, 56 or 48 kbit/s, through NAudio.
    /// </summary>
    public class CodecG722 : AudioCodecBase
    {
        private readonly G722Codec codec = new G722Codec();
        private readonly G722CodecState encoderState;
        private readonly G722CodecState decoderState;
        private readonly object sync = new object();

        /// <param name="bitrate">64000, 56000 or 48000; 0 takes 64000.</param>
        public CodecG722(int bitrate)
            : base(CodecPayloadType.G722, "G722", 16000, bitrate == 0 ? 64000 : bitrate)
        {
            encoderState = new G722CodecState(Bitrate, G722Flags.None);
            decoderState = new G722CodecState(Bitrate, G722Flags.None);
        }

        public override byte[] Encode(byte[] data)
        {
            short[] samples = Ozeki.Common.Converters.ToShortArray(data);
            // The buffer holds one byte per two samples, so 320 samples (20 ms at 16 kHz) give 160
            // bytes.
            var encoded = new byte[samples.Length / 2];
            lock (sync)
                codec.Encode(encoderState, encoded, samples, samples.Length);
            return encoded;
        }

        public override byte[] Decode(byte[] data)
        {
            var samples = new short[data.Length * 2];
            int count;
            lock (sync)
                count = codec.Decode(decoderState, samples, data, data.Length);
            // Each byte can give up to two samples, and the array is cut to the count the decoder
            // returned.
            System.Array.Resize(ref samples, count);
            return Ozeki.Common.Converters.ToByteArray(samples);
        }
    }
}

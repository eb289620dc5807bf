/*
 * Turns host-order 16-bit PCM into L16 by swapping the bytes of each sample, and back the same
 * way, since the swap undoes itself.
 */
namespace Ozeki.Media.Codec.L16
{
    /// <summary>
    /// L16: 16-bit linear PCM in network byte order, at any sample rate and channel count.
    /// </summary>
    public class CodecL16 : AudioCodecBase
    {
        private readonly int channels;

        /// <summary>
        /// The bitrate is sampleRate × 16 × channels; for example 8000 Hz mono gives 128000.
        /// </summary>
        public CodecL16(int sampleRate, int channels)
            : base(CodecPayloadType.L16, "L16", sampleRate, sampleRate * 16 * channels)
        {
            this.channels = channels;
        }

        public override int Channels
        {
            get { return channels; }
        }

        public override byte[] Encode(byte[] data)
        {
            return SwapBytes(data);
        }

        public override byte[] Decode(byte[] data)
        {
            return SwapBytes(data);
        }

        private static byte[] SwapBytes(byte[] data)
        {
            // An odd trailing byte is dropped, so 5 bytes come back as 4.
            var result = new byte[data.Length - data.Length % 2];
            for (int i = 0; i < result.Length; i += 2)
            {
                result[i] = data[i + 1];
                result[i + 1] = data[i];
            }
            return result;
        }
    }
}

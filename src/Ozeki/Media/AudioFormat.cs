using Ozeki.Media.Audio.Converter;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents the audio media format: the PCM layout, the packetization time and the codec.
    /// </summary>
    public class AudioFormat
    {
        /// <summary>
        /// Samples per second.
        /// </summary>
        public int SampleRate { get; private set; }

        public int Channels { get; private set; }

        /// <summary>
        /// Bits per sample.
        /// </summary>
        public int BitRate { get; private set; }

        /// <summary>
        /// Length of one packet in milliseconds.
        /// </summary>
        public int PacketizationTime { get; private set; }

        public AudioType AudioCodecType { get; private set; }

        /// <summary>
        /// Bitrate of the codec, for the codecs that have more than one; 0 otherwise.
        /// </summary>
        public int AudioCodecBitrate { get; private set; }

        /// <summary>
        /// The converter that turns PCM into this format.
        /// </summary>
        public AudioConverterType AudioConverterType { get; private set; }

        /// <summary>
        /// 8000 Hz, mono, 16 bits per sample, 20 ms packets of the given type.
        /// </summary>
        public AudioFormat(AudioType audioCodecType)
            : this(8000, 1, 16, 20, audioCodecType, 0)
        {
        }

        public AudioFormat(int sampleRate, int channels, int bitRate)
            : this(sampleRate, channels, bitRate, 20)
        {
        }

        public AudioFormat(int sampleRate, int channels, int bitRate, int packetizationTime)
            : this(sampleRate, channels, bitRate, packetizationTime, AudioType.PCM, 0)
        {
        }

        public AudioFormat(int sampleRate, int channels, int bitRate, AudioType audioCodecType)
            : this(sampleRate, channels, bitRate, 20, audioCodecType, 0)
        {
        }

        public AudioFormat(int sampleRate, int channels, int bitRate, int packetizationTime, AudioType audioCodecType, int audioCodecBitrate)
        {
            SampleRate = sampleRate;
            Channels = channels;
            BitRate = bitRate;
            PacketizationTime = packetizationTime;
            AudioCodecType = audioCodecType;
            AudioCodecBitrate = audioCodecBitrate;
            AudioConverterType = AudioConverterType.ACM;
        }

        /// <summary>
        /// The size in bytes of one packet of PCM in this layout.
        /// </summary>
        public int GetByteSize()
        {
            return SampleRate * PacketizationTime / 1000 * Channels * (BitRate / 8);
        }

        public override bool Equals(object obj)
        {
            var other = obj as AudioFormat;
            if (ReferenceEquals(other, null)) return false;

            return other.SampleRate == SampleRate && other.Channels == Channels && other.BitRate == BitRate &&
                   other.PacketizationTime == PacketizationTime && other.AudioCodecType == AudioCodecType &&
                   other.AudioCodecBitrate == AudioCodecBitrate && other.AudioConverterType == AudioConverterType;
        }

        public override int GetHashCode()
        {
            return ((SampleRate * 31 + Channels) * 31 + BitRate) * 31 + PacketizationTime * 7 + (int)AudioCodecType * 131 + AudioCodecBitrate;
        }

        public static bool operator ==(AudioFormat left, AudioFormat right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(AudioFormat left, AudioFormat right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return string.Format("{0} {1} Hz {2} ch {3} bit {4} ms", AudioCodecType, SampleRate, Channels, BitRate, PacketizationTime);
        }
    }
}

namespace Ozeki.Media.Audio.Waveform.Formats
{
    /// <summary>
    /// The layout of PCM audio: sample rate, bits per sample and channels.
    /// </summary>
    public class WaveFormat
    {
        public int SampleRate { get; private set; }
        public int BitsPerSample { get; private set; }
        public int Channels { get; private set; }

        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }

        /// <summary>
        /// Bytes of one sample of every channel.
        /// </summary>
        public int BlockAlign
        {
            get { return Channels * BitsPerSample / 8; }
        }

        public int AverageBytesPerSecond
        {
            get { return SampleRate * BlockAlign; }
        }
    }
}

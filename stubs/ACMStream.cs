// Stand-in for ACMStream, the Windows audio compression manager stream that AudioDataConverter
// drives, which does not exist outside Windows. It really converts PCM between layouts: 8 or
// 16 bits per sample, mono or stereo, and any sample rate, the resampling handed on to
// NAudio.Core's WDL resampler.
using System;
using NAudio.Dsp;
using Ozeki.Media.Audio.Waveform.Formats;

namespace Ozeki.Media.Audio.Converter
{
    internal sealed class ACMStream : IDisposable
    {
        private readonly WaveFormat source;
        private readonly WaveFormat destination;
        private readonly WdlResampler resampler;

        /// <summary>
        /// Holds up to one second of source audio for each Convert call.
        /// </summary>
        public byte[] SourceBuffer { get; private set; }

        /// <summary>
        /// Holds the result of the last Convert call.
        /// </summary>
        public byte[] DestBuffer { get; private set; }

        public ACMStream(WaveFormat source, WaveFormat destination)
        {
            this.source = source;
            this.destination = destination;
            SourceBuffer = new byte[source.AverageBytesPerSecond];
            DestBuffer = new byte[SourceToDest(SourceBuffer.Length) + destination.BlockAlign * 64];
            if (source.SampleRate != destination.SampleRate)
            {
                resampler = new WdlResampler();
                resampler.SetMode(true, 2, false);
                resampler.SetFilterParms();
                resampler.SetFeedMode(true);
                resampler.SetRates(source.SampleRate, destination.SampleRate);
            }
        }

        /// <summary>
        /// The destination bytes that the source bytes need, rounded up to a whole block.
        /// </summary>
        public int SourceToDest(int sourceBytes)
        {
            return (int)(((long)sourceBytes / source.BlockAlign * destination.SampleRate + source.SampleRate - 1) / source.SampleRate * destination.BlockAlign);
        }

        public int DestToSource(int destBytes)
        {
            return (int)((long)destBytes / destination.BlockAlign * source.SampleRate / destination.SampleRate * source.BlockAlign);
        }

        /// <summary>
        /// Converts the first bytes of SourceBuffer into DestBuffer; gives the bytes written, and
        /// the source bytes used.
        /// </summary>
        public int Convert(int bytes, out int sourceBytesUsed)
        {
            int frames = bytes / source.BlockAlign;
            sourceBytesUsed = frames * source.BlockAlign;
            int channels = destination.Channels;

            // Source samples as floats in the destination's channel layout.
            var samples = new float[frames * channels];
            for (int frame = 0; frame < frames; frame++)
            {
                float left = Read(frame * source.Channels), right = source.Channels > 1 ? Read(frame * source.Channels + 1) : left;
                if (channels == 1)
                    samples[frame] = source.Channels > 1 ? (left + right) / 2 : left;
                else
                {
                    samples[frame * 2] = left;
                    samples[frame * 2 + 1] = right;
                }
            }

            if (resampler != null)
            {
                float[] input;
                int inputOffset;
                resampler.ResamplePrepare(frames, channels, out input, out inputOffset);
                Array.Copy(samples, 0, input, inputOffset, samples.Length);
                samples = new float[(DestBuffer.Length / destination.BlockAlign) * channels];
                int produced = resampler.ResampleOut(samples, 0, frames, samples.Length / channels, channels);
                Array.Resize(ref samples, produced * channels);
            }

            int bytesPerSample = destination.BitsPerSample / 8;
            for (int i = 0; i < samples.Length; i++)
            {
                float value = Math.Max(-1f, Math.Min(1f, samples[i]));
                if (bytesPerSample == 1)
                    DestBuffer[i] = (byte)(value * 127 + 128);
                else
                {
                    short sample = (short)(value * 32767);
                    DestBuffer[2 * i] = (byte)sample;
                    DestBuffer[2 * i + 1] = (byte)(sample >> 8);
                }
            }
            return samples.Length * bytesPerSample;
        }

        /// <summary>
        /// The sample at the index of SourceBuffer's samples, from -1 to 1.
        /// </summary>
        private float Read(int index)
        {
            if (source.BitsPerSample == 8)
                return (SourceBuffer[index] - 128) / 128f;
            return (short)(SourceBuffer[2 * index] | SourceBuffer[2 * index + 1] << 8) / 32768f;
        }

        public void Dispose()
        {
        }
    }
}

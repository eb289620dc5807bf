using Ozeki.Common.Exceptions;
using Ozeki.Media.Audio.Waveform.Formats;

namespace Ozeki.Media.Audio
{
    internal static class WaveFormatEx
    {
        /// <summary>
        /// Throws MediaException MediaFormatIsNull on null; otherwise copies the sample rate, bit rate and
        /// channel count into a new WaveFormat.
        /// </summary>
        public static WaveFormat AsWaveFormat(this AudioFormat mediaFormat)
        {
            if (mediaFormat == null)
                throw new MediaException((int)MediaExceptions.MediaFormatIsNull, "MediaFormat is null.", null);

            WaveFormat waveFormat = new WaveFormat(mediaFormat.SampleRate, mediaFormat.BitRate, mediaFormat.Channels);
            return waveFormat;
        }

        /// <summary>
        /// Throws MediaException WaveFormatIsNull on null; packetizationTime is passed through unchanged.
        /// </summary>
        public static AudioFormat AsVoIPMediaFormat(this Ozeki.Media.Audio.Waveform.Formats.WaveFormat waveFormat, int packetizationTime)
        {
            if (waveFormat == null)
                throw new MediaException((int)MediaExceptions.WaveFormatIsNull, "WaveFormat is null.", null);

            return new AudioFormat((int)waveFormat.SampleRate, (int)waveFormat.Channels, (int)waveFormat.BitsPerSample, packetizationTime);
        }
    }
}

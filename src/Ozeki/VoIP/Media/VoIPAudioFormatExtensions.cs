using Ozeki.Common.Exceptions;
using Ozeki.Media.Audio.Waveform.Formats;

namespace Ozeki.Media.Audio
{
    internal static class WaveFormatEx
    {
        /// <summary>
        /// Throws MediaException 0x4E18 on null; otherwise copies the sample rate, bit rate and
        /// channel count into a new WaveFormat.
        /// </summary>
        public static WaveFormat AsWaveFormat(this AudioFormat mediaFormat)
        {
            if (mediaFormat == null)
                throw new MediaException(0x4E18, "MediaFormat is null.", null);

            WaveFormat waveFormat = new WaveFormat(mediaFormat.SampleRate, mediaFormat.BitRate, mediaFormat.Channels);
            return waveFormat;
        }

        /// <summary>
        /// Throws MediaException 0x4E19 on null; packetizationTime is passed through unchanged.
        /// </summary>
        public static AudioFormat AsVoIPMediaFormat(this Ozeki.Media.Audio.Waveform.Formats.WaveFormat waveFormat, int packetizationTime)
        {
            if (waveFormat == null)
                throw new MediaException(0x4E19, "WaveFormat is null.", null);

            return new AudioFormat((int)waveFormat.SampleRate, (int)waveFormat.Channels, (int)waveFormat.BitsPerSample, packetizationTime);
        }
    }
}

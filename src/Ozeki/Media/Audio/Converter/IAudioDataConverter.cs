using System;
using Ozeki.Media.Audio.Waveform.Formats;

namespace Ozeki.Media.Audio.Converter
{
    /// <summary>
    /// Converts PCM audio from one layout into another.
    /// </summary>
    public interface IAudioDataConverter : IDisposable
    {
        byte[] Convert(byte[] source);
    }

    internal static class AudioDataConverterFactory
    {
        /// <summary>
        /// Both kinds of converter convert through the audio compression stream.
        /// </summary>
        public static IAudioDataConverter CreateConverter(AudioConverterType type, WaveFormat sourceFormat, WaveFormat destinationFormat)
        {
            return new AudioDataConverter(sourceFormat, destinationFormat);
        }
    }
}

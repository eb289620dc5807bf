using System;

namespace Ozeki.Media.Audio
{
    /// <summary>
    /// Encodes PCM audio data into a codec's format; null while there is nothing to give yet.
    /// </summary>
    public interface IAudioEncoder : IDisposable
    {
        AudioData Encode(AudioData data);
    }

    /// <summary>
    /// Decodes a codec's audio data into PCM.
    /// </summary>
    public interface IAudioDecoder : IDisposable
    {
        AudioData Decode(AudioData data);
    }
}

/*
 * An audio receiver that takes data and is also told when a sender connects or disconnects.
 */
using System;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// Receives audio data.
    /// </summary>
    public interface IAudioReceiver : IMediaReceiver<AudioData, AudioFormat>, IDisposable
    {
        void SenderConnected(IAudioSender sender);
        void SenderDisconnected(IAudioSender sender);
    }
}

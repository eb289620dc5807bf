/*
 * An audio sender that sends data and is also told when a receiver connects or disconnects.
 */
using System;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// Sends audio data.
    /// </summary>
    public interface IAudioSender : IMediaSender<AudioData, AudioFormat>, IDisposable
    {
        void ReceiverConnected(IAudioReceiver receiver);
        void ReceiverDisconnected(IAudioReceiver receiver);
    }
}

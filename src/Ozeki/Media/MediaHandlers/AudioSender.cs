/*
 * Base for audio senders that routes the interface's receiver connect and disconnect calls to
 * protected virtual hooks. Both hooks are empty, so subclasses override only the ones they need.
 */
using Ozeki.Media.Audio;

namespace Ozeki.Media.MediaHandlers
{
	public abstract class AudioSender : AbstractMediaSender<AudioData, AudioFormat>, IAudioSender, IMediaSender<AudioData, AudioFormat>
	{
		void IAudioSender.ReceiverConnected(IAudioReceiver receiver)
		{
			ReceiverConnected(receiver);
		}

		void IAudioSender.ReceiverDisconnected(IAudioReceiver receiver)
		{
			ReceiverDisconnected(receiver);
		}

		protected virtual void ReceiverConnected(IAudioReceiver receiver)
		{
		}

		protected virtual void ReceiverDisconnected(IAudioReceiver receiver)
		{
		}
	}
}

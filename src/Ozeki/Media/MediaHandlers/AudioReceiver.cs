/*
 * Base for audio receivers that routes the interface's sender connect and disconnect calls to
 * protected virtual hooks, which do nothing unless a subclass overrides them.
 */
using Ozeki.Media.Audio;

namespace Ozeki.Media.MediaHandlers
{
	public abstract class AudioReceiver : AbstractMediaReceiver<AudioData, AudioFormat>, IAudioReceiver, IMediaReceiver<AudioData, AudioFormat>
	{
		void IAudioReceiver.SenderConnected(IAudioSender sender)
		{
			SenderConnected(sender);
		}

		void IAudioReceiver.SenderDisconnected(IAudioSender sender)
		{
			SenderDisconnected(sender);
		}

		protected virtual void SenderConnected(IAudioSender sender)
		{
		}

		protected virtual void SenderDisconnected(IAudioSender sender)
		{
		}
	}
}

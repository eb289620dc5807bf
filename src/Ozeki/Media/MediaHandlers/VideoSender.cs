/*
 * Base class of video senders: the IVideoSender connect and disconnect calls go to protected
 * virtual methods, which do nothing unless a subclass overrides them.
 */
namespace Ozeki.Media.MediaHandlers
{
	public abstract class VideoSender : AbstractMediaSender<VideoData, VideoFormat>, IVideoSender, IMediaSender<VideoData, VideoFormat>
	{
		void IVideoSender.ReceiverConnected(IVideoReceiver receiver)
		{
			ReceiverConnected(receiver);
		}

		void IVideoSender.ReceiverDisconnected(IVideoReceiver receiver)
		{
			ReceiverDisconnected(receiver);
		}

		protected virtual void ReceiverConnected(IVideoReceiver receiver)
		{
		}

		protected virtual void ReceiverDisconnected(IVideoReceiver receiver)
		{
		}
	}
}

/*
 * Base for video receivers that accepts only uncompressed video by default and routes sender
 * connect and disconnect calls to empty virtual hooks.
 */
using Ozeki.Media.Video;

namespace Ozeki.Media.MediaHandlers
{
	public abstract class VideoReceiver : AbstractMediaReceiver<VideoData, VideoFormat>, IVideoReceiver, IMediaReceiver<VideoData, VideoFormat>
	{
		protected VideoReceiver()
		{
			var defaultFormats = new VideoFormat[]
			{
				new VideoFormat(VideoType.Uncompressed)
			};
			// A subclass that takes other formats has to set its own list after this base
			// constructor runs.
			SetReceiveFormats(defaultFormats);
		}

		void IVideoReceiver.SenderConnected(IVideoSender sender)
		{
			SenderConnected(sender);
		}

		void IVideoReceiver.SenderDisconnected(IVideoSender sender)
		{
			SenderDisconnected(sender);
		}

		protected virtual void SenderConnected(IVideoSender sender)
		{
		}

		protected virtual void SenderDisconnected(IVideoSender sender)
		{
		}
	}
}

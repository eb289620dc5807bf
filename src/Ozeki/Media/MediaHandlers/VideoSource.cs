/*
 * Exposes received video as an event. The constructor requests only uncompressed frames, and each
 * frame that arrives is raised through MediaDataReceived with this source as sender.
 */
namespace Ozeki.Media.MediaHandlers
{
	using System;

	using Ozeki.Media.Video;

    internal class VideoSource : VideoReceiver
    {
		public VideoSource()
        {
            this.SetReceiveFormats(new VideoFormat[] { new VideoFormat(VideoType.Uncompressed, 0, null, 0) });
        }

		public event EventHandler<VideoData> MediaDataReceived;

        protected override void OnDataReceived(object sender, VideoData data)
        {
			var dataReceived = this.MediaDataReceived;

			if (dataReceived != null)
			{
				dataReceived(this, data);	
			}
        }
    }
}

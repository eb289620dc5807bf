/*
 * Captures a single uncompressed frame on demand. TakeSnapshot clears the stored frame, requests
 * uncompressed video, and waits up to 300 ms for OnDataReceived to store a frame and set the
 * event. The first uncompressed frame then clears the receive formats again, so no further frames
 * are requested. A timeout yields null.
 */
namespace Ozeki.Media.MediaHandlers.Video
{
    using System.Threading;

	using Ozeki.Media.Video;

    public class SnapshotHandler : VideoReceiver
    {
        private VideoData current;
        
        private ManualResetEvent resetEvent;

        public SnapshotHandler()
        {
            resetEvent = new ManualResetEvent(false);
        }

        protected override void OnDataReceived(object sender, VideoData data)
        {
            if (data.Format.CodecType != VideoType.Uncompressed)
            {
                return;
            }

			current = data;
			
			resetEvent.Set();

			SetReceiveFormats(new VideoFormat[0]);
        }

        public Snapshot TakeSnapshot()
        {
			current = null;
			resetEvent.Reset();

			SetReceiveFormats(new VideoFormat[] { new VideoFormat(VideoType.Uncompressed, 0, null, 0) });

			// The wait's result is ignored: a timeout shows up as current still being null.
			resetEvent.WaitOne(300);

			if (current == null)
			{
				return null;
			}

			if (current.Format.CodecType != VideoType.Uncompressed)
			{
				return null;
			}

			return new Snapshot(current);
        }
    }
}

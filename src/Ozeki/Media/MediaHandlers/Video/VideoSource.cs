using Ozeki.Media;
using Ozeki.Media.MediaHandlers.Video;
using Ozeki.VoIP;
using Ozeki.VoIP.Media;

namespace Ozeki.Media.MediaHandlers.Video
{
    /// <summary>
    /// VideoHandler which generates video stream.
    /// </summary>
    internal class VideoSource : VideoHandler
    {
        protected override void DataReceived(object sender, VoIPEventArgs<VideoData> e)
        {
            // Each received frame is forwarded unchanged.
            SendData(e.Item);
        }
    }

}

/*
 * Passes every video frame it receives on unchanged through SendData, so frames pushed into it
 * flow to its connected destinations.
 */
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
        public override void OnDataReceived(object sender, VideoData data)
        {
            SendData(data);
        }
    }

}

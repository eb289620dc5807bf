/*
 * Links one video handler to another. On construction it subscribes to the source's format and
 * data events, tells both ends about the link and logs it. Each frame the source sends is filtered
 * before it reaches the destination, and non-null format changes are forwarded. Dispose tells both
 * ends about the teardown, unsubscribes and logs it.
 */
using System.Collections.Generic;
using System.Linq;

using Ozeki.Common.Logger;
using Ozeki.Media.MediaHandlers.Video;
using Ozeki.VoIP;
using Ozeki.VoIP.Media;

namespace Ozeki.Media
{
    internal class VideoConnection : MediaConnection
    {
        private readonly VideoHandler _source;
        private readonly VideoHandler _destination;
        private ILog _logger;


        public VideoConnection(VideoHandler source, VideoHandler destination)
        {
            _source = source;
            _source.MediaFormatChanged += Source_MediaFormatChanged;
            _source.DataSent += SourceDataSent;

            _destination = destination;

            _source.OnConnectedToDestination(destination);
            _destination.OnSourceConnected(source);
            _logger = Ozeki.Common.Logger.LogManager.GetLogger(string.Format("Media.VideoConnection.{0}", GetHashCode()));

            LogManager.LogWithCode(_logger, 55500, _source, _source.ID, _destination, _destination.ID);
        }

        void SourceDataSent(object sender, VoIPEventArgs<VideoData> e)
        {
            // Frames of a type the destination does not list as receivable are dropped.
            if (!_destination.ReceiveVideoTypes.Contains<VideoType>(e.Item.Type))
            {
                return;
            }

            if (e.Item.Type == VideoType.Uncompressed)
            {
                // An uncompressed frame is dropped when both ends share Uncompressed plus at least
                // one other type. If Uncompressed is the only common type, the frame passes.
                List<VideoType> commonVideoTypes = VideoTypeHelper.GetCommonVideoTypes(_source.ReceiveVideoTypes, _destination.ReceiveVideoTypes);
                if (commonVideoTypes.Contains(VideoType.Uncompressed) && commonVideoTypes.Count > 1)
                {
                    return;
                }
            }

            _destination.ReceiveData(sender, e);
        }

        private void Source_MediaFormatChanged(object sender, VoIPEventArgs<VideoFormat> e)
        {
            // A null format is ignored rather than forwarded.
            if (e.Item == null)
            {
                return;
            }
            _destination.UpdateMediaFormat(e.Item);
        }
          
        protected override void Dispose(bool disposing)
        {
            // This reverses the constructor's wiring, so the source no longer raises events into
            // this connection.
            _source.OnDisconnectedFromDestination(_destination);
            _destination.OnSourceDisconnected(_source);
            _source.MediaFormatChanged -= Source_MediaFormatChanged;
            _source.DataSent -= SourceDataSent;
            LogManager.LogWithCode(_logger, 55005);
        }
    }
}

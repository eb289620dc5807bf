using System;
using System.Linq;

using Ozeki.Common;
using Ozeki.Media.MediaHandlers;
using Ozeki.Media.MediaHandlers.Video;

namespace Ozeki.Media
{
    /// <summary>
    /// The handler delivers the data received from a source to a destination.
    /// </summary>
    public class MediaConnector : IDisposable
    {
        private readonly ConnectionContainer<AudioHandler> _audioConnections;
        private readonly ConnectionContainer<VideoHandler> _videoConnections;

        public MediaConnector()
        {
            _audioConnections = new ConnectionContainer<AudioHandler>();
            _videoConnections = new ConnectionContainer<VideoHandler>();
        }


        public bool Connect(AudioHandler source, AudioHandler destination)
        {
            return _audioConnections.Connect(source, destination);
        }

        public bool Disconnect(AudioHandler source, AudioHandler destination)
        {
            return _audioConnections.Disconnect(source, destination);
        }

        public bool IsConnected(AudioHandler source, AudioHandler destination)
        {
            return _audioConnections.IsConnected(source, destination);
        }

        public bool Connect(VideoHandler source, VideoHandler destination)
        {
            return _videoConnections.Connect(source, destination);
        }

        public bool Disconnect(VideoHandler source, VideoHandler destination)
        {
            return _videoConnections.Disconnect(source, destination);
        }

        #region Dispose

        /// <summary>
        /// Releases all resources used by this class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
#if !WindowsCE && !SILVERLIGHT && !PocketPC
            GC.SuppressFinalize(this);
#endif
        }

        private void Dispose(bool disposing)
        {
            _audioConnections.Dispose();
            _videoConnections.Dispose();
        }

#if !WindowsCE && !SILVERLIGHT && !PocketPC
        ~MediaConnector()
        {
            Dispose(false);
        }
#endif
        #endregion
    }
}

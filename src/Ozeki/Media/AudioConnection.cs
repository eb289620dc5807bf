/*
 * Links an audio source handler to a destination handler. The constructor subscribes to the
 * source's data and to both handlers' format-change events, notifies both ends of the link, and
 * builds a converter for the current pair of wave formats. Each packet the source sends goes
 * through ProcessReceivedData, which converts PCM to the destination format when the formats
 * differ and a converter exists; the packet is then forwarded unless the destination does not
 * accept its type. A format change on either side rebuilds the converter under the same lock the
 * conversion uses. Dispose undoes the subscriptions and notifications and disposes the converter.
 */
namespace Ozeki.Media
{
    using System;
    using System.Linq;
    using Ozeki.Media.Audio;
    using Ozeki.Media.Audio.Converter;
    using Ozeki.Media.MediaHandlers;
    using Ozeki.Common.Exceptions;
    using Ozeki.VoIP;
    using Ozeki.VoIP.Media;
    using Ozeki.Common.Logger;

    internal class AudioConnection : MediaConnection
    {
        public AudioHandler Source
        {
            get
            {
                return this._source;
            }
        }

        public AudioHandler Destination
        {
            get
            {
                return this._destination;
            }
        }

        private IAudioDataConverter _converter;
        /// <summary>
        /// When false, packets are forwarded in their own format and the converter is never used,
        /// although InitConverter still builds it.
        /// </summary>
        private readonly bool _convertFormat;
        /// <summary>
        /// True once InitConverter finished for the current formats, either with a converter or
        /// with equal wave formats needing none; while false, packets pass through unconverted.
        /// </summary>
        private bool _initialized;
        private readonly AudioHandler _source;
        private readonly AudioHandler _destination;
        private ILog _logger;

        public AudioConnection(AudioHandler source, AudioHandler destination)
            : this(source, destination, true)
        {
        }

        /// <summary>
        /// Guards _converter and _initialized between a conversion in progress and rebuilds
        /// triggered by format changes or Dispose.
        /// </summary>
        private readonly object _syncLock = new object();

        public AudioConnection(AudioHandler source, AudioHandler destination, bool convertFormat)
        {
            // Both handlers need a format up front; the checks come before any subscription, so a
            // throw leaves neither handler touched.
            if (source.MediaFormat == null)
                throw new MediaException((int)MediaExceptions.SourceMediaFormatIsNull, "Source MediaFormat is null.", null);

            if (destination.MediaFormat == null)
                throw new MediaException((int)MediaExceptions.DestinationMediaFormatIsNull, "Destination MediaFormat is null.", null);

            this._source = source;
            this._source.MediaFormatChanged += SourceMediaFormatChanged;
            this._source.DataSent += this.SourceDataSent;

            this._destination = destination;
            this._destination.MediaFormatChanged += this.DestinationMediaFormatChanged;

            this._source.OnConnectedToDestination(destination);
            this._destination.OnSourceConnected(source);

            // Comes after both fields are set, because GetHashCode reads them to name the logger.
            this._logger = LogManager.GetLogger(string.Format("Media.AudioConnection.{0}", GetHashCode()));
            LogManager.LogWithCode(this._logger, 55000, source, source.ID, source.MediaFormat, destination, destination.ID, destination.MediaFormat);

            this._initialized = false;
            this._convertFormat = convertFormat;
            InitConverter();
        }

        private void SourceDataSent(object sender, VoIP.VoIPEventArgs<VoIP.Media.AudioData> e)
        {
            ForwardToDestination(sender, e);
        }

        private void SourceMediaFormatChanged(object sender, VoIP.VoIPEventArgs<VoIP.Media.AudioFormat> e)
        {
            ReInitConverter();
        }

        private void DestinationMediaFormatChanged(object sender, VoIP.VoIPEventArgs<VoIP.Media.AudioFormat> e)
        {
            ReInitConverter();
        }

        private void ForwardToDestination(object sender, VoIP.VoIPEventArgs<AudioData> e)
        {
            var targetMediaFormat = this._destination.MediaFormat;

            // A packet is dropped when either the packet or the destination has no format.
            if (e.Item.MediaFormat == null) return;
            if (targetMediaFormat == null) return;

            // Conversion runs before the type check below, so a packet whose type the destination
            // rejects is still converted first.
            var processedData = ProcessReceivedData(e.Item);

            //check if the Type is supported by the Destination
            if (!this._destination.ReceiveAudioTypes.Contains(e.Item.Type))
                return;

            //if AudioType is not common, do not forward it ever
            //because it will only cause noise
            if (e.Item.Type == AudioType.PCM)
            {
                var commonAudioTypes = AudioTypeHelper.GetCommonAudioTypes(this._source.ReceiveAudioTypes,
                    this._destination.ReceiveAudioTypes);
                if (commonAudioTypes.Contains(AudioType.PCM) && commonAudioTypes.Count > 1)
                    return;
            }

            // The forwarded packet is the converted one when conversion happened, otherwise the
            // original.
            this._destination.ReceiveData(this, new VoIPEventArgs<AudioData>(processedData));
        }

        private AudioData ProcessReceivedData(AudioData mediaData)
        {
            if (!this._convertFormat)
                return mediaData;

            // Equal formats need no conversion, and the lock is not taken for them.
            if (mediaData.MediaFormat.Equals(this._destination.MediaFormat))
                return mediaData;

            lock (this._syncLock)
            {
                if (!this._initialized) return mediaData;
                if (this._converter == null) return mediaData;

                //We can only convert PCM
                if (mediaData.Type != AudioType.PCM)
                    return mediaData;

                // If the converter returns null, the original packet is forwarded instead.
                var data = this._converter.Convert(mediaData.Data);
                if (data == null)
                    return mediaData;

                // The converted packet carries the destination format and keeps the original
                // timestamp.
                return new AudioData(this._destination.MediaFormat, data, mediaData.TimeStamp);
            }
        }

        private void ReInitConverter()
        {
            InitConverter();
        }

        private void InitConverter()
        {
            lock (this._syncLock)
            {
                this._initialized = false;
                // With either format missing, the connection stays uninitialised, so packets pass
                // through unchanged until the next format change.
                if (this._source.MediaFormat == null || this._destination.MediaFormat == null) return;
                // Any earlier converter is disposed before a new one is made, so a reconfiguration
                // does not leave native converters behind, nor a disposed one in use.
                if (this._converter != null) this._converter.Dispose();
                this._converter = null;

                var sourceWaveFormat = this._source.MediaFormat.AsWaveFormat();
                var destinationWaveFormat = this._destination.MediaFormat.AsWaveFormat();

                // Matching wave formats need no converter; the connection counts as initialised
                // with _converter left null.
                if (sourceWaveFormat.Equals(destinationWaveFormat))
                {
                    LogManager.LogWithCode(this._logger, 55001);
                    this._initialized = true;
                    return;
                }

                var converterType = this.Destination.ConverterType;
                // The destination chooses the converter type; the factory may return a different
                // type, which is only logged.
                this._converter = AudioDataConverterFactory.CreateConverter(converterType, sourceWaveFormat, destinationWaveFormat);
                // With no converter, the connection stays uninitialised and packets pass through
                // unconverted.
                if (this._converter == null)
                {
                    LogManager.LogWithCode(this._logger, 55004);
                    return;
                }

                if (converterType != this._converter.Type)
                {
                    LogManager.LogWithCode(this._logger, 55003, converterType, this._converter.Type);
                }

                LogManager.LogWithCode(this._logger, 55002, this._converter.Type);
                this._initialized = true;
            }
        }

        /// <summary>
        /// Reverses the constructor: both ends are told of the disconnection and all three event
        /// handlers are removed before the converter is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this._source.OnDisconnectedFromDestination(this._destination);
            this._destination.OnSourceDisconnected(this._source);
            this._source.MediaFormatChanged -= SourceMediaFormatChanged;
            this._source.DataSent -= this.SourceDataSent;
            this._destination.MediaFormatChanged -= this.DestinationMediaFormatChanged;
            // Under the lock, so a packet being converted on another thread finishes first.
            lock (this._syncLock)
            {
                if (this._converter != null) this._converter.Dispose();
            }
            LogManager.LogWithCode(this._logger, 55005);
        }

        public override int GetHashCode()
        {
            // Source and destination hashes are summed, so a connection and its reverse share a
            // hash; the value also names this connection's logger.
            return this._source.GetHashCode() + this._destination.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", this._source, this._destination);
        }
    }
}

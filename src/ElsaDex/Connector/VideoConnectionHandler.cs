/*
 * Fans each frame from one video sender out to its receivers, converting it when a receiver needs
 * a different format. The constructor subscribes to the sender's MediaDataSent. Every frame is
 * validated and given a resolution if it lacks one, and when its format changes the per-receiver
 * target formats are recomputed through VideoFormatSelector. A receiver with no target gets the
 * frame as is; for the others the frame is decoded, resized and encoded, with each intermediate
 * result kept in a per-frame dictionary so receivers sharing a target or a stage reuse it. H.264
 * frames that begin with a four-byte start code are delivered as separate NAL units.
 */
namespace ElsaDex.Connector {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Ozeki.Common.Logger;
    using Ozeki.Connector;
    using Ozeki.IPPWrapper.Util;
    using Ozeki.Media;
    using Ozeki.Media.MediaHandlers;
    using ElsaDex.Converters;
    using Ozeki.Media.Connector;
    using Ozeki.Media.Video;
    using VideoDecoderCache = Ozeki.Media.Converters.VideoDecoderCache;
    using VideoConverterCache = Ozeki.Media.Converters.VideoConverterCache;
    using VideoEncoderCache = Ozeki.Media.Converters.VideoEncoderCache;
    using Ozeki.VoIP.Media;
    using Ozeki.Media.Codec.H264;
    using Ozeki.Media.Codec.H263;
    using System.Threading;

    /// <summary>
    /// Route video packets between that should be managed by multiple codecs
    /// </summary>
    class VideoConnectionHandler : MediaConnectionHandler<IVideoSender, IVideoReceiver> {
        private VideoDecoderCache decoderCache;
        private VideoConverterCache converterCache;
        private VideoEncoderCache encoderCache;
        /// <summary>
        /// Target format per receiver, rebuilt whenever the source format or a receiver's formats
        /// change; a null value or a missing key means that receiver gets the frame unconverted.
        /// </summary>
        private Dictionary<IVideoReceiver, VideoFormat> receiverFormats;
        /// <summary>
        /// Format of the last accepted frame. It is null until the first frame gets through
        /// FixFormat, and until then no target formats are computed.
        /// </summary>
        private VideoFormat currentSourceFormat;
        /// <summary>
        /// Set to 1 by the first Dispose; later calls see 1 and return.
        /// </summary>
        private int disposed;
        private ILog logger;

        public VideoConnectionHandler(IVideoSender videoSender) : base(videoSender) {
            this.decoderCache = new VideoDecoderCache();
            this.converterCache = new VideoConverterCache();
            this.encoderCache = new VideoEncoderCache();
            this.receiverFormats = new Dictionary<IVideoReceiver, VideoFormat>();
            this.logger = LogManager.GetLogger(String.Format("Media.VideoConnectionHandler.{0}", this.GetHashCode()));

            videoSender.MediaDataSent += SenderMediaDataSent;
        }

        public override bool AddReceiver(IVideoReceiver receiver) {
            // The handler follows this receiver's format changes so that its target can be
            // recomputed.
            receiver.ReceiveFormatsChanged += ReceiverOnSupportedFormatChanged;
            bool success = base.AddReceiver(receiver);
            // A receiver joining while frames flow gets its target from the next frame on.
            this.FindReceiverFormats();
            return success;
        }

        public override bool RemoveReceiver(IVideoReceiver receiver) {
            // Only the subscription and the list entry are removed. The receiver's old entry in
            // receiverFormats stays until the next recompute, but it is never read, since only
            // listed receivers are served.
            receiver.ReceiveFormatsChanged -= ReceiverOnSupportedFormatChanged;
            return base.RemoveReceiver(receiver);
        }

        private void ReceiverOnSupportedFormatChanged(object sender, EventArgs eventArgs) {
            FindReceiverFormats();
        }

        private void FindReceiverFormats() {
            // Before any frame the source format is unknown, so there is nothing to select
            // against; the first frame triggers the selection.
            if (this.currentSourceFormat == null) {
                return;
            }

            Ozeki.Connector.VideoFormatSelector selector = new Ozeki.Connector.VideoFormatSelector(this.mediaReceivers);
            // The selector gets the sender's type name and the source format, and its result
            // replaces the whole dictionary.
            this.receiverFormats = selector.GetReceiverFormats(this.mediaSender.GetType().Name, this.currentSourceFormat);

            StringBuilder stringBuilder = new StringBuilder(100);
            // Logs one entry per receiver; a null target is shown as the source format because
            // that receiver gets the frame unchanged.
            foreach (VideoFormat format in this.receiverFormats.Values) {
                if (format == null) {
                    stringBuilder.Append(currentSourceFormat.ToString() + "(SourceFormat)");
                } else {
                    stringBuilder.Append(format.ToString());
                }
                stringBuilder.Append(" | ");
            }
            LogManager.LogWithCode(this.logger, 0xD8CD, stringBuilder.ToString());
        }

        private void SenderMediaDataSent(object sender, VideoData data) {
            if (!this.ValidateVideoData(data)) {
                return;
            }

            // Frames whose resolution cannot be found are dropped for all receivers.
            if (!this.FixFormat(data)) {
                return;
            }

            // Selection runs only when the format changes, not on every frame.
            if (this.currentSourceFormat == null || this.currentSourceFormat != data.Format) {
                this.currentSourceFormat = data.Format;
                this.FindReceiverFormats();
            }

            // The cache lives for this frame only, keyed by format, and is shared by all receivers
            // and by the decode, resize and encode stages. Example: two receivers that both target
            // the same H.263 format get a single decode and a single encode.
            Dictionary<VideoFormat, VideoData> videoDataCache = new Dictionary<VideoFormat, VideoData>(10);
            foreach (IVideoReceiver mediaReceiver in this.mediaReceivers) {
                // Receivers that are null or report no receive formats are skipped.
                if (this.ValidateMediaReceiver(mediaReceiver)) {
                    VideoFormat selectedFormat = null;
                    if (this.receiverFormats.ContainsKey(mediaReceiver)) {
                        selectedFormat = this.receiverFormats[mediaReceiver];
                    }

                    if (selectedFormat == null) {
                        this.SendDataToReceiver(sender, mediaReceiver, data);
                    } else if (videoDataCache.ContainsKey(selectedFormat)) {
                        this.SendDataToReceiver(sender, mediaReceiver, videoDataCache[selectedFormat]);
                    } else {
                        VideoData convertedVideoData = this.ConvertVideo(data, videoDataCache, selectedFormat);
                        if (convertedVideoData == null) {
                            // Only this receiver misses this frame.
                            continue;
                        }

                        this.SendDataToReceiver(sender, mediaReceiver, convertedVideoData);
                    }
                }
            }
        }

        private bool FixFormat(VideoData data) {
            // Only frames without a resolution are changed; all others pass through as they are.
            if (data.Format.Resolution == null) {
                // An H.264 SPS NAL unit carries width, height and frame rate, so the format is
                // rebuilt from it with a bitrate of 0.
                if (data.Format.CodecType == VideoType.H264 && H264Sps.NaluIsSps(data.Data)) {
                    H264Sps sps = new H264Sps(data.Data);
                    data.Format = data.Format.Modify(new Resolution((int)sps.Width, (int)sps.Height), sps.FrameRate, 0);
                } else {
                    // For H.263, H.263+ and MPEG-4, the first frame is decoded once just to learn
                    // its resolution, frame rate and bitrate; if it cannot be decoded, the frame
                    // is dropped.
                    if (data.Format.CodecType == VideoType.H263 || data.Format.CodecType == VideoType.H263_plus || data.Format.CodecType == VideoType.MPEG4) {
                        if (this.currentSourceFormat == null) {
                            VideoData videoDataForFormatDetection = decoderCache.Decode(data);
                            if (videoDataForFormatDetection == null) {
                                return false;
                            }
                            data.Format = data.Format.Modify(videoDataForFormatDetection.Format.Resolution, videoDataForFormatDetection.Format.MaxFramerate, videoDataForFormatDetection.Format.MaxBitrate);
                            return true;
                        }
                    }

                    // Any other frame without a resolution takes the last known source format,
                    // which replaces its format entirely. Before such a format is known the frame
                    // is dropped, as with H.264 frames that arrive before the first SPS.
                    if (this.currentSourceFormat == null) {
                        return false;
                    }
                    data.Format = this.currentSourceFormat;
                }
            }
            return true;
        }

        private void SendDataToReceiver(object sender, IVideoReceiver receiver, VideoData data) {
            if (data.Format.CodecType == VideoType.H264) {
                // Only data starting with 00 00 00 01 is split; each piece goes out as its own
                // VideoData with the original format and timestamp.
                if (this.H264SplittingIsNeeded(data)) {
                    var splittedList = Split(data.Data);

                    for (var i = 0; i < splittedList.Count; i++) {
                        receiver.OnDataReceived(sender, new VideoData(data.Format, splittedList[i], data.Timestamp));
                    }
                } else {
                    receiver.OnDataReceived(sender, data);
                }
            } else {
                receiver.OnDataReceived(sender, data);
            }
        }

        private VideoData ConvertVideo(VideoData data, Dictionary<VideoFormat, VideoData> videoDataCache, VideoFormat destFormat)
        {
            try
            {
                // The stages run in the order decode, resize, encode, and each can return a result
                // cached for an earlier receiver.
                VideoData decodedData = this.DecodeData(data, videoDataCache);
                if (decodedData == null)
                {
                    return null;
                }

                decodedData = this.ResizeData(decodedData, videoDataCache, destFormat.Resolution);
                return this.EncodeData(decodedData, videoDataCache, destFormat);
            }
            catch (Exception exception)
            {
                this.logger.Log(LogLevel.Error, 0, "Video conversion failed: " + exception.Message);
                return null;
            }
        }

        private VideoData DecodeData(VideoData data, Dictionary<VideoFormat, VideoData> videoDataCache) {
            if (data.Format.CodecType == VideoType.Uncompressed) {
                return data;
            }

            // A raw frame at the source resolution, decoded for an earlier receiver, is reused
            // instead of decoding again.
            VideoData videoData = videoDataCache.Values.FirstOrDefault(item => item.Format.CodecType == VideoType.Uncompressed && item.Format.Resolution == data.Format.Resolution);
            if (videoData != null) {
                return videoData;
            }

            videoData = this.decoderCache.Decode(data);
            if (videoData != null) {
                videoDataCache.Add(videoData.Format, videoData);
            }
            return videoData;
        }

        private VideoData ResizeData(VideoData data, Dictionary<VideoFormat, VideoData> videoDataCache, Resolution destResolution) {
            VideoData resizedData = this.Resize(data, destResolution);
            // The ContainsKey check matters when no resize happened: Resize then returns the
            // decoded frame, which is already cached under its format.
            if (resizedData != null && !videoDataCache.ContainsKey(resizedData.Format)) {
                videoDataCache.Add(resizedData.Format, resizedData);
            }

            return resizedData;
        }

        private VideoData Resize(VideoData data, Resolution destResolution) {
            // At the same resolution the frame itself is returned, not a copy.
            if (data.Format.Resolution == destResolution) {
                return data;
            }

            return this.converterCache.Resize(data, destResolution);
        }

        private VideoData EncodeData(VideoData data, Dictionary<VideoFormat, VideoData> videoDataCache, VideoFormat selectedFormat) {
            // An uncompressed target is served by the decoded and resized frame itself.
            if (selectedFormat.CodecType == VideoType.Uncompressed) {
                return data;
            }

            VideoData encodedData = this.encoderCache.Encode(data, selectedFormat);
            if (encodedData != null) {
                // Cached under the encoder's output format, so later receivers with an equal
                // target format reuse it.
                videoDataCache.Add(encodedData.Format, encodedData);
            }

            return encodedData;
        }

        private bool ValidateMediaReceiver(IVideoReceiver mediaReceiver) {
            if (mediaReceiver == null) {
                return false;
            }

            if (mediaReceiver.ReceiveFormats == null) {
                return false;
            }

            if (mediaReceiver.ReceiveFormats.Count == 0) {
                return false;
            }

            return true;
        }

        private bool ValidateVideoData(VideoData e) {
            if (e == null) {
                return false;
            }

            if (e.Data == null) {
                return false;
            }

            if (e.Format == null) {
                return false;
            }

            return true;
        }

        private bool H264SplittingIsNeeded(VideoData data) {
            if (data.Format.CodecType != VideoType.H264) {
                // Callers pass only H.264 frames.
                throw new InvalidOperationException();
            }

            // Fewer than four bytes cannot hold a start code.
            if (data.Data.Length < 4) {
                return false;
            }

            var bytes = data.Data;
            return bytes[0] == 0x00 &&
                bytes[1] == 0x00 &&
                bytes[2] == 0x00 &&
                bytes[3] == 0x01;
        }

        private static List<int> SearchPattern(byte[] data) {
            var result = new List<int>();

            // The loop stops at Length - 4, the last index where four bytes still fit. Only the
            // four-byte start code is found, not the three-byte form.
            for (var i = 0; i < data.Length - 3; i++) {
                if (data[i] == 0x00 &&
                data[i + 1] == 0x00 &&
                data[i + 2] == 0x00 &&
                data[i + 3] == 0x01)
                    result.Add(i);
            }

            return result;
        }

        /// <summary>
        /// Example: for 00 00 00 01 A B 00 00 00 01 C the start codes sit at 0 and 6. The first
        /// piece runs from index 4 to 6 (A B) and the last from 10 to the end (C); the start codes
        /// themselves are left out of every piece.
        /// </summary>
        private static List<byte[]> Split(byte[] array) {
            var startPositions = SearchPattern(array);

            // With no start code, the whole array is returned as a single piece.
            if (startPositions.Count == 0) {
                var arrays = new List<byte[]>(1);
                arrays.Add(array);
                return arrays;
            }

            var returnValue = new List<byte[]>(startPositions.Count);
            for (var i = 0; i < startPositions.Count; i++) {
                var startpos = startPositions[i] + 4;
                var length = 0;

                if (i == startPositions.Count - 1) {
                    length = array.Length - startpos;
                } else {
                    length = startPositions[i + 1] - startpos;
                }

                var newArray = new byte[length];
                Array.Copy(array, startpos, newArray, 0, length);
                returnValue.Add(newArray);
            }

            return returnValue;
        }

        protected override void Dispose(bool disposing) {
            // Runs only once. Unsubscribing first stops new frames from reaching the caches that
            // are disposed next.
            if (Interlocked.Exchange(ref disposed, 1) != 0) {
                return;
            }
            this.mediaSender.MediaDataSent -= SenderMediaDataSent;
            this.decoderCache.Dispose();
            this.encoderCache.Dispose();
            this.converterCache.Dispose();
            base.Dispose(disposing);
        }
    }
}

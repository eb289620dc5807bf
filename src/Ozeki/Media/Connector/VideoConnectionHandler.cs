/*
 * Forwards every frame a video sender emits to all attached receivers, converting it to each
 * receiver's chosen format. The constructor subscribes to the sender's MediaDataSent. Each frame
 * is checked and has a missing resolution filled in where possible. A change of source format, or
 * of a receiver's accepted formats, triggers a fresh per-receiver target selection. Conversion
 * runs decode, resize and encode, sharing intermediate results across receivers through a
 * per-frame dictionary keyed by format, and H264 frames that open with a four-byte start code are
 * split into separate pieces before delivery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Ozeki.Common;
using Ozeki.Common.Logger;
using Ozeki.Media.Converters;
using Ozeki.Media.MediaHandlers;

namespace Ozeki.Media.Connector
{
    class VideoConnectionHandler : MediaConnectionHandler<IVideoSender, IVideoReceiver>
    {
        private VideoDecoderCache decoderCache;
        private VideoConverterCache converterCache;
        private VideoEncoderCache encoderCache;

        /// <summary>
        /// Target format per receiver from the last selection; a missing or null entry means that
        /// receiver gets source frames unchanged.
        /// </summary>
        private Dictionary<IVideoReceiver, VideoFormat> receiverFormats;
        /// <summary>
        /// Format of the last accepted frame. It is null until the first frame arrives, and target
        /// selection does nothing until it is set.
        /// </summary>
        private VideoFormat currentSourceFormat;

        /// <summary>
        /// Set to 1 atomically by Dispose so the teardown runs only once.
        /// </summary>
        private int disposed = 0;

        private ILog logger;

        public VideoConnectionHandler(IVideoSender videoSender)
            : base(videoSender)
        {
            decoderCache = new VideoDecoderCache();
            converterCache = new VideoConverterCache();
            encoderCache = new VideoEncoderCache();
            receiverFormats = new Dictionary<IVideoReceiver, VideoFormat>();

            logger = LogManager.GetLogger(String.Format("Media.VideoConnection.{0}", GetHashCode()));
            
            videoSender.MediaDataSent += SenderMediaDataSent;
        } 

        public override bool AddReceiver(IVideoReceiver receiver)
        {
            // Unsubscribed again in RemoveReceiver; any change of accepted formats recomputes the
            // targets of every receiver.
            receiver.ReceiveFormatsChanged += ReceiverOnSupportedFormatChanged;

            bool success = base.AddReceiver(receiver);
            if (success)
            {
                // Both ends are notified only when the base accepted the receiver.
                mediaSender.ReceiverConnected(receiver);
                receiver.SenderConnected(mediaSender);
                // A receiver joining while frames flow gets its target from the next frame on.
                FindReceiverFormats();
            }
            return success;
        }

        public override bool RemoveReceiver(IVideoReceiver receiver)
        {
            receiver.ReceiveFormatsChanged -= ReceiverOnSupportedFormatChanged;

            bool success = base.RemoveReceiver(receiver);
            if (success)
            {
                mediaSender.ReceiverDisconnected(receiver);
                receiver.SenderDisconnected(mediaSender);
            }
            return success;
        }

        private void ReceiverOnSupportedFormatChanged(object sender, EventArgs eventArgs)
        {
            FindReceiverFormats();
        }

        private void FindReceiverFormats()
        {
            if (currentSourceFormat == null)
                return;

            // Selection covers all current receivers at once and replaces the whole map, given the
            // sender's type name and the current source format.
            VideoFormatSelector selector = new VideoFormatSelector(mediaReceivers);
            receiverFormats = selector.GetReceiverFormats(mediaSender.GetType().Name, currentSourceFormat);

            StringBuilder sb = new StringBuilder(100);
            foreach (VideoFormat frm in receiverFormats.Values)
            {
                // A null format means no conversion, so the log shows the source format in its
                // place.
                if (frm == null)
                    sb.Append(currentSourceFormat.ToString() + "(SourceFormat)");
                else
                    sb.Append(frm.ToString());
                sb.Append(" | ");
            }

            LogManager.LogWithCode(logger, UserCode.Debug, sb.ToString());
        }

        private void SenderMediaDataSent(object sender, VideoData data)
        {
           
            if (!ValidateVideoData(data))
                return;     

            // Frames whose resolution cannot be worked out are dropped before any receiver sees
            // them.
            if (!FixFormat(data))
                return;

            // Targets are recomputed only when the frame's format differs from the last one, not
            // on every frame.
            if (currentSourceFormat == null || currentSourceFormat != data.Format)
            {
                currentSourceFormat = data.Format;
                FindReceiverFormats();
            }

            // Built anew for every frame. It maps each format already produced for this frame to
            // its data, so receivers wanting the same target share one conversion and later
            // conversions can reuse the decoded picture.
            var videoDataCache = new Dictionary<VideoFormat, VideoData>(10);

            foreach (IVideoReceiver mediaReceiver in mediaReceivers)
            {
                if (!ValidateMediaReceiver(mediaReceiver))
                    continue;

                VideoFormat destinationFormat = null;
                // A receiver without an entry gets the source data unchanged.
                if (receiverFormats.ContainsKey(mediaReceiver))
                {
                    destinationFormat = receiverFormats[mediaReceiver];
                }

                if (destinationFormat == null)
                {
                    SendDataToReceiver(sender, mediaReceiver, data);
                    continue;
                }

                // Hit when an earlier receiver's conversion already produced this target format
                // for the same frame.
                if (videoDataCache.ContainsKey(destinationFormat))
                {
                    SendDataToReceiver(sender, mediaReceiver, videoDataCache[destinationFormat]);
                    continue;
                }

                VideoData videoData = ConvertVideo(data, videoDataCache, destinationFormat);
                if (videoData == null)
                {
                    // A failed conversion skips only this receiver.
                    continue;
                }

                SendDataToReceiver(sender, mediaReceiver, videoData);
            }
        }

        private bool FixFormat(VideoData data)
        {
            // Only frames without a resolution need fixing; all others pass through untouched.
            if (data.Format.Resolution == null)
            {
                // An H264 sequence parameter set carries the picture size and frame rate, so those
                // fill the format directly, with a max bitrate of 0.
                if (data.Format.CodecType == VideoType.H264 && IPPWrapper.Util.H264Sps.NaluIsSps(data.Data))
                {
                    IPPWrapper.Util.H264Sps param = new IPPWrapper.Util.H264Sps(data.Data);

                    data.Format = data.Format.Modify(new Video.Resolution((int) param.Width, (int) param.Height), param.FrameRate, 0);
                }
                else if ((data.Format.CodecType == VideoType.H263 || data.Format.CodecType == VideoType.H263_plus || data.Format.CodecType == VideoType.MPEG4) && currentSourceFormat == null)
                {
                    // Reached only while no source format is known, so only the first H263, H263+
                    // or MPEG4 frame is decoded just to learn its size and rate; later ones take
                    // the stored format below.
                    VideoData decodedData = decoderCache.Decode(data);
                    if (decodedData == null)
                    {
                        return false;
                    }

                    data.Format = data.Format.Modify(decodedData.Format.Resolution, decodedData.Format.MaxFramerate,
                                                     decodedData.Format.MaxBitrate);
                }
                else
                {
                    // Other frames, including H264 frames that are not an SPS, borrow the last
                    // known format, and are dropped while none exists yet.
                    if (currentSourceFormat == null)
                        return false;

                    data.Format = currentSourceFormat;
                }
            }

            return true;
        }

        private void SendDataToReceiver(object sender, IVideoReceiver receiver, VideoData data)
        {
            // Only H264 data that opens with a 00 00 00 01 start code is split; everything else
            // goes out in one piece.
            if (data.Format.CodecType == VideoType.H264)
            {
                if (H264SplittingIsNeeded(data))
                {
                    // Each piece is delivered with the frame's format and timestamp.
                    List<byte[]> splittedArrays = Split(data.Data);
                    for (int i = 0; i < splittedArrays.Count; i++)
                    {
                        receiver.OnDataReceived(sender, new VideoData(data.Format, splittedArrays[i], data.Timestamp));
                    }
                }
                else
                {
                    receiver.OnDataReceived(sender, data);
                }
            }
            else
            {
                receiver.OnDataReceived(sender, data);
            }
        }

        private VideoData ConvertVideo(VideoData data, Dictionary<VideoFormat,VideoData> videoDataCache, VideoFormat destFormat)
        {
            // Any decode, resize or encode exception is logged and becomes null, and the caller
            // then drops the frame for this receiver.
            try
            {
                // The steps share videoDataCache, so a picture decoded or resized for one receiver
                // is reused for the next.
                VideoData decodedData = DecodeData(data, videoDataCache);
                if (decodedData == null)
                {
                    return null;
                }

                decodedData = ResizeData(decodedData, videoDataCache, destFormat.Resolution);

                return EncodeData(decodedData, videoDataCache, destFormat);
            }
            catch(Exception exception)
            {
                logger.Log(LogLevel.Error, 0, "Video conversion failed: " + exception.Message);
                return null;
            }
        }

        private VideoData DecodeData(VideoData data, Dictionary<VideoFormat,VideoData> videoDataCache)
        {
            if (data.Format.CodecType == VideoType.Uncompressed)
                return data;

            // An uncompressed picture already made for this frame at the source resolution stands
            // in for a second decode.
            var decodedData = videoDataCache.Values.FirstOrDefault(
                       item => item.Format.CodecType == VideoType.Uncompressed &&
                               item.Format.Resolution == data.Format.Resolution);

            if(decodedData != null)
            {
                return decodedData;
            }

            decodedData = decoderCache.Decode(data);

            if (decodedData != null)
            {
                videoDataCache.Add(decodedData.Format, decodedData);
            }

            return decodedData;
        }

        private VideoData ResizeData(VideoData data, Dictionary<VideoFormat,VideoData> videoDataCache, Video.Resolution destResolution)
        {
            VideoData resizedData = Resize(data, destResolution);

            // Resize returns its input unchanged when the sizes match, and that input may already
            // be in the cache, hence the key check.
            if (resizedData != null && !videoDataCache.ContainsKey(resizedData.Format))
                videoDataCache.Add(resizedData.Format, resizedData);

            return resizedData;
        }

        private VideoData Resize(VideoData data, Video.Resolution destResolution)
        {
            if (data.Format.Resolution == destResolution)
                return data;

            return converterCache.Resize(data, destResolution);
        }

        private VideoData EncodeData(VideoData data, Dictionary<VideoFormat,VideoData> videoDataCache, VideoFormat selectedFormat)
        {
            // An uncompressed target is served by the resized picture, which ResizeData has
            // already cached.
            if (selectedFormat.CodecType == VideoType.Uncompressed)
                return data;

            VideoData result = encoderCache.Encode(data, selectedFormat);
            if (result != null)
            {
                videoDataCache.Add(result.Format, result);
            }

            return result;
        }        

        /// <summary>
        /// Receivers that accept no formats are skipped for every frame.
        /// </summary>
        private bool ValidateMediaReceiver(IVideoReceiver mediaReceiver)
        {
            if(mediaReceiver == null)
                return false;

            if (mediaReceiver.ReceiveFormats == null)
                return false;

            if (mediaReceiver.ReceiveFormats.Count == 0)
                return false;

            return true;
        }

        private bool ValidateVideoData(VideoData e)
        {
            if(e == null)
                return false;

            if (e.Data == null)
                return false;

            if (e.Format == null)
                return false;

            return true;
        }

        private bool H264SplittingIsNeeded(VideoData data)
        {
            if (data.Format.CodecType != VideoType.H264)
            {
                throw new InvalidOperationException();
            }

            if (data.Data.Length < 4)
                return false;

            byte[] array = data.Data;
            // Checks only the first four bytes, so a three-byte 00 00 01 start code does not
            // trigger a split.
            return (array[0] == 0 && array[1] == 0 && array[2] == 0 && array[3] == 1);
        }

        private static List<int> SearchPattern(byte[] data)
        {
            var result = new List<int>();
            // Stops three bytes short of the end so that data[i + 3] stays in range.
            for (int i = 0; i < data.Length - 3; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 0 && data[i + 3] == 1)
                {
                    result.Add(i);
                }
            }
            return result;
        }

        private static List<byte[]> Split(byte[] array)
        {
            var positions = SearchPattern(array);

            // With no start code there is nothing to split, so the whole array is returned as a
            // single piece.
            if (positions.Count == 0)
            {
                List<byte[]> arrays = new List<byte[]>(1);
                arrays.Add(array);
                return arrays;
            }

            List<byte[]> result = new List<byte[]>(positions.Count);
            for (int i = 0; i < positions.Count; i++)
            {
                // Each piece starts after its 4-byte start code and ends at the next code or at
                // the array end. For example, [0,0,0,1,A,B,0,0,0,1,C] gives positions 0 and 6, so
                // the pieces are [A,B] (start 4, length 2) and [C] (start 10, length 1).
                int startIdx = positions[i] + 4;
                int length = 0;

                if (i == positions.Count - 1)
                {
                    length = array.Length - startIdx;
                }
                else
                {
                    length = positions[i + 1] - startIdx;
                }

                byte[] newArray = new byte[length];
                System.Array.Copy(array, startIdx, newArray, 0, length);
                result.Add(newArray);
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // Exchange returns the old value, so only the first call, even among concurrent ones,
            // goes on.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;

            // Unsubscribes before the caches are disposed, so frames sent afterwards no longer
            // reach them.
            mediaSender.MediaDataSent -= SenderMediaDataSent;
            decoderCache.Dispose();
            encoderCache.Dispose();
            converterCache.Dispose();
            base.Dispose(disposing);
        }
    }
}

/*
 * Chooses, for each video receiver, the format in which a source stream should reach it. A
 * receiver that lists a format the source format supports is mapped to null; receivers with no
 * formats are left out of the result. For the other receivers, each receiver's ranked formats are
 * scored by how many receivers they can serve, overlapping choices are merged so the more general
 * one survives, and each receiver gets a copy of a surviving format filled in from the source's
 * resolution, frame rate and, for H264, quality bitrate. Each call stores the source format in a
 * field that the ranking and the filling-in read, so those only hold meaning during
 * GetReceiverFormats.
 */
namespace Ozeki.Media.Connector
{
    using System.Collections.Generic;
    using Ozeki.Common.Concurrent;
    using Ozeki.Common.Logger;
    using Ozeki.Media.Codec.H264;
    using Ozeki.Media.MediaHandlers;

    public class VideoFormatSelector
    {
        /// <summary>
        /// The sequence is kept as given and enumerated again on every GetReceiverFormats call.
        /// </summary>
        private readonly IEnumerable<IVideoReceiver> videoReceivers;
        /// <summary>
        /// Set at the start of GetReceiverFormats and read by SupportedFormatsComparison and
        /// CreateCodecFormat.
        /// </summary>
        private VideoFormat sourceFormat;
        private ILog logger;

        public VideoFormatSelector(IEnumerable<IVideoReceiver> videoReceivers)
        {
            this.videoReceivers = videoReceivers;
            // The hash code in the logger name tells instances apart in the log.
            this.logger = LogManager.GetLogger(string.Format("Media.VideoFormatSelector.{0}", this.GetHashCode()));
        }

        /// <summary>
        /// The result maps receivers with native support to null and the others to a filled-in
        /// format; a receiver with null or empty ReceiveFormats is not added.
        /// </summary>
        public Dictionary<IVideoReceiver, VideoFormat> GetReceiverFormats(string sourceHandlerName, VideoFormat sourceFormat)
        {
            this.sourceFormat = sourceFormat;
            List<IVideoReceiver> receiversWithOriginalFormatSupport = new List<IVideoReceiver>();
            Dictionary<IVideoReceiver, List<VideoFormat>> receiversWithoutOriginalFormatSupport = new Dictionary<IVideoReceiver, List<VideoFormat>>();

            LogManager.LogWithCode(this.logger, 56031, sourceHandlerName, sourceFormat.ToString());
            foreach (IVideoReceiver receiver in videoReceivers)
            {
                if (receiver.ReceiveFormats == null || receiver.ReceiveFormats.Count == 0)
                {
                    LogManager.LogWithCode(this.logger, 56032, receiver.GetType().Name);
                    continue;
                }

                // A copy is sorted so the receiver's own list keeps its order; after sorting, the
                // preferred format comes first.
                List<VideoFormat> supportedFormats = new List<VideoFormat>(receiver.ReceiveFormats);
                supportedFormats.Sort(this.SupportedFormatsComparison);

                bool supportsNative = false;
                int index = 0;
                foreach (VideoFormat format in supportedFormats)
                {
                    index++;
                    LogManager.LogWithCode(this.logger, 56033, receiver.GetType().Name, index, format.ToString());

                    // The first ranked format that the source format supports marks the receiver
                    // as native, and the remaining formats are not checked.
                    if (sourceFormat.Supports(format))
                    {
                        LogManager.LogWithCode(this.logger, 56034, receiver.GetType().Name);
                        supportsNative = true;
                        receiversWithOriginalFormatSupport.Add(receiver);
                        break;
                    }
                }

                if (!supportsNative)
                {
                    receiversWithoutOriginalFormatSupport.Add(receiver, supportedFormats);
                }
            }

            // Optimal formats are chosen per receiver, and overlapping choices are then collapsed
            // into a set.
            Dictionary<IVideoReceiver, VideoFormat> optimalFormats = this.GetOptimalFormats(receiversWithoutOriginalFormatSupport);
            ConcurrentHashSet<VideoFormat> optimalFormatSet = FilterDuplicateFormats(optimalFormats);
            Dictionary<IVideoReceiver, VideoFormat> selectedFormats = new Dictionary<IVideoReceiver, VideoFormat>();

            // Each surviving format is filled in once and given to every receiver whose chosen
            // format it supports; ContainsKey keeps the first assignment if two surviving formats
            // fit the same receiver.
            foreach (VideoFormat optimalFormat in optimalFormatSet)
            {
                VideoFormat modifiedFormat = this.CreateCodecFormat(optimalFormat);
                foreach (IVideoReceiver receiver in optimalFormats.Keys)
                {
                    if (optimalFormat.Supports(optimalFormats[receiver]) && !selectedFormats.ContainsKey(receiver))
                    {
                        selectedFormats[receiver] = modifiedFormat;
                    }
                }
            }

            // Native receivers are added last with a null value; a receiver already in the map
            // from the loop above would make Add throw.
            foreach (IVideoReceiver nativeSupportReceiver in receiversWithOriginalFormatSupport)
            {
                selectedFormats.Add(nativeSupportReceiver, null);
            }

            LogManager.LogWithCode(this.logger, 56035, sourceHandlerName, selectedFormats.Count);
            return selectedFormats;
        }

        /// <summary>
        /// Unset resolution or frame rate falls back to the source value. The frame rate is also
        /// capped at the source rate. For H264, the bitrate is lowered to what the quality setting
        /// gives at that size and rate, but never raised; an unset bitrate of 0 takes it.
        /// </summary>
        private VideoFormat CreateCodecFormat(VideoFormat destFormat)
        {
            Ozeki.Media.Video.Resolution resolution = destFormat.Resolution;
            double framerate = destFormat.MaxFramerate;
            int bitrate = destFormat.MaxBitrate;

            //By default use sourceformat parameters
            if (resolution == default(Ozeki.Media.Video.Resolution))
            {
                resolution = this.sourceFormat.Resolution;
            }

            if (framerate == 0.0 || framerate > this.sourceFormat.MaxFramerate)
            {
                framerate = this.sourceFormat.MaxFramerate;
            }

            // The quality bitrate is computed from the resolution and frame rate after the source
            // fallbacks above.
            if (destFormat as H264VideoFormat != null)
            {
                H264VideoFormat h264Format = destFormat as H264VideoFormat;
                int qualityBitrate = Ozeki.Media.Video.VideoQualityConverter.ConvertToBitrate(h264Format.Quality, resolution.Width, resolution.Height, framerate);
                // For example, with an unset bitrate of 0 the quality value is taken; with a set
                // bitrate of 512000 and a quality value of 384000 the lower 384000 is used; with a
                // quality value of 800000 the set 512000 stays.
                if (bitrate == 0 || qualityBitrate < bitrate)
                {
                    bitrate = qualityBitrate;
                }
            }

            //Construct format based on parameters
            return destFormat.Modify(resolution, framerate, bitrate);
        }

        /// <summary>
        /// A new format that supports a format already in the set replaces it, and a new format
        /// that some kept format supports is dropped; otherwise it is added. For example, if A
        /// supports B, then B followed by A leaves only A, and A followed by B also leaves only A.
        /// </summary>
        private static ConcurrentHashSet<VideoFormat> FilterDuplicateFormats(Dictionary<IVideoReceiver, VideoFormat> optimalFormats)
        {
            ConcurrentHashSet<VideoFormat> optimalFormatSet = new ConcurrentHashSet<VideoFormat>();

            //Filter duplicates
            foreach (VideoFormat optimalFormat in optimalFormats.Values)
            {
                bool addSuccess = false;

                foreach (VideoFormat addedFormat in optimalFormatSet)
                {
                    // A format equal to a kept one sets no flag here and is passed to the TryAdd
                    // below.
                    if (optimalFormat != addedFormat)
                    {
                        if (optimalFormat.Supports(addedFormat))
                        {
                            optimalFormatSet.TryRemove(addedFormat);
                            optimalFormatSet.TryAdd(optimalFormat);
                            addSuccess = true;
                        }
                        else if (addedFormat.Supports(optimalFormat))
                        {
                            addSuccess = true;
                        }
                    }
                }

                if (!addSuccess)
                {
                    optimalFormatSet.TryAdd(optimalFormat);
                }
            }

            return optimalFormatSet;
        }

        /// <summary>
        /// Each receiver's formats are tried in ranked order, and the one that serves the most
        /// receivers is kept; the strict greater-than means ties keep the earlier, higher-ranked
        /// format. For example, if F1 serves 1 receiver and F2 serves 3, F2 is kept. If no
        /// candidate serves any receiver, the receiver is mapped to null.
        /// </summary>
        private Dictionary<IVideoReceiver, VideoFormat> GetOptimalFormats(Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats)
        {
            Dictionary<IVideoReceiver, VideoFormat> allReceiverFormats = new Dictionary<IVideoReceiver, VideoFormat>();
            foreach (IVideoReceiver receiver in preferredFormats.Keys)
            {
                int receiverCount = 0;
                VideoFormat selectedFormat = null;
                foreach (VideoFormat format in preferredFormats[receiver])
                {
                    int supported = this.GetSupportedReceivers(format, preferredFormats);
                    if (supported > receiverCount)
                    {
                        selectedFormat = format;
                        receiverCount = supported;
                    }
                }

                if (selectedFormat != null)
                {
                    LogManager.LogWithCode(this.logger, 56036, receiver.GetType().Name, selectedFormat.ToString());
                }
                else
                {
                    LogManager.LogWithCode(this.logger, 56037, receiver.GetType().Name);
                }

                allReceiverFormats.Add(receiver, selectedFormat);
            }

            return allReceiverFormats;
        }

        /// <summary>
        /// Counts receivers, the one being evaluated included, that have at least one format this
        /// format supports; the break ensures each receiver counts once.
        /// </summary>
        private int GetSupportedReceivers(VideoFormat formatToSupport, Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats)
        {
            int result = 0;
            foreach (List<VideoFormat> receivedFormats in preferredFormats.Values)
            {
                foreach (VideoFormat format in receivedFormats)
                {
                    if (formatToSupport.Supports(format))
                    {
                        result++;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Ranking used to sort a receiver's formats, with the preferred format first: codec type
        /// first, then resolution, then frame rate, then bitrate. It returns 0 only when none of
        /// these decide.
        /// </summary>
        private int SupportedFormatsComparison(VideoFormat format1, VideoFormat format2)
        {
            // Codec order is Uncompressed, H264, H263_plus, H263; two other differing types rank
            // equally here and fall through to the resolution checks.
            if (format1.CodecType != format2.CodecType)
            {
                if (format1.CodecType == VideoType.Uncompressed)
                {
                    return -1;
                }

                if (format2.CodecType == VideoType.Uncompressed)
                {
                    return 1;
                }

                if (format1.CodecType == VideoType.H264)
                {
                    return -1;
                }

                if (format2.CodecType == VideoType.H264)
                {
                    return 1;
                }

                if (format1.CodecType == VideoType.H263_plus)
                {
                    return -1;
                }

                if (format2.CodecType == VideoType.H263_plus)
                {
                    return 1;
                }

                if (format1.CodecType == VideoType.H263)
                {
                    return -1;
                }

                if (format2.CodecType == VideoType.H263)
                {
                    return 1;
                }
            }

            // A format without a resolution ranks ahead of one with a resolution;
            // CreateCodecFormat later fills in the source resolution.
            if (format1.Resolution == (Media.Video.Resolution)null && format2.Resolution != (Media.Video.Resolution)null)
            {
                return -1;
            }

            if (format2.Resolution == (Media.Video.Resolution)null && format1.Resolution != (Media.Video.Resolution)null)
            {
                return 1;
            }

            // Equal resolutions leave the order to the frame rate and bitrate.
            if (format1.Resolution != (Media.Video.Resolution)null && format2.Resolution != (Media.Video.Resolution)null && format1.Resolution != format2.Resolution)
            {
                // A resolution with the source's aspect ratio ranks first; if both or neither
                // share it, the one GetClosest picks relative to the source wins.
                if (sourceFormat.Resolution.Ratio == format1.Resolution.Ratio && sourceFormat.Resolution.Ratio != format2.Resolution.Ratio)
                {
                    return -1;
                }

                if (sourceFormat.Resolution.Ratio == format2.Resolution.Ratio && sourceFormat.Resolution.Ratio != format1.Resolution.Ratio)
                {
                    return 1;
                }

                Ozeki.Media.Video.Resolution closest = sourceFormat.Resolution.GetClosest(format1.Resolution, format2.Resolution);

                if (closest == format1.Resolution)
                {
                    return -1;
                }
                else if (closest == format2.Resolution)
                {
                    return 1;
                }
            }

            // An unset frame rate ranks first; otherwise the one nearer the source wins, for
            // example 25 ranks before 15 when the source runs at 30.
            if (format1.MaxFramerate == 0.0 && format2.MaxFramerate != 0)
            {
                return -1;
            }

            if (format2.MaxFramerate == 0.0 && format1.MaxFramerate != 0)
            {
                return 1;
            }

            if (System.Math.Abs(sourceFormat.MaxFramerate - format1.MaxFramerate) < System.Math.Abs(sourceFormat.MaxFramerate - format2.MaxFramerate))
            {
                return -1;
            }

            if (System.Math.Abs(sourceFormat.MaxFramerate - format1.MaxFramerate) > System.Math.Abs(sourceFormat.MaxFramerate - format2.MaxFramerate))
            {
                return 1;
            }

            if (format1.MaxFramerate == 0.0 && format2.MaxFramerate != 0)
            {
                return -1;
            }

            if (format2.MaxFramerate == 0.0 && format1.MaxFramerate != 0)
            {
                return 1;
            }

            // An unset bitrate ranks first; otherwise the higher bitrate wins, for example 512000
            // before 256000.
            if (format1.MaxBitrate == 0 && format2.MaxBitrate != 0)
            {
                return -1;
            }

            if (format2.MaxBitrate == 0 && format1.MaxBitrate != 0)
            {
                return 1;
            }

            if (format1.MaxBitrate > format2.MaxBitrate)
            {
                return -1;
            }

            if (format1.MaxBitrate < format2.MaxBitrate)
            {
                return 1;
            }

            return 0;
        }
    }
}

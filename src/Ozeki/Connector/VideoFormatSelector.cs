/*
 * Chooses, for each video receiver, the format a video source should be delivered in, given the
 * source's own format. GetReceiverFormats sorts each receiver's accepted formats by closeness to
 * the source and maps receivers that the source already satisfies to null. The rest go through
 * GetOptimalFormats, which picks the candidate covering the most of those receivers, and then
 * FilterDuplicateFormats, which merges candidates that cover one another. CreateCodecFormat fills
 * in each surviving candidate from the source. The source format is kept in a field because both
 * the sort comparison and CreateCodecFormat read it, so it must be set before either runs.
 */
using System;
using System.Collections.Generic;

using Ozeki.Media;
using Ozeki.Media.MediaHandlers;
using Ozeki.Media.Codec.H264;
using Ozeki.Media.Video;
using Ozeki.VoIP.Media;
using Ozeki.Common.Logger;
using Ozeki.Common.Concurrent;

namespace Ozeki.Connector
{
    /// <summary>
    /// Apart from the logger, the only state it keeps is the last source format, so calls that
    /// overlap on one instance share that field.
    /// </summary>
    internal class VideoFormatSelector
    {
        /// <summary>
        /// The receivers considered on every call; the sequence is enumerated afresh each time
        /// GetReceiverFormats runs.
        /// </summary>
        private readonly IEnumerable<IVideoReceiver> videoReceivers;

        /// <summary>
        /// Set at the start of each GetReceiverFormats call and read by SupportedFormatsComparison
        /// and CreateCodecFormat.
        /// </summary>
        private VideoFormat sourceFormat;

        private ILog logger;

        public VideoFormatSelector(IEnumerable<IVideoReceiver> videoReceivers)
        {
            this.videoReceivers = videoReceivers;
            // The hash code in the logger name tells instances apart in the log.
            logger = LogManager.GetLogger(String.Format("Media.VideoFormatSelector.{0}", GetHashCode()));
        }

        public Dictionary<IVideoReceiver, VideoFormat> GetReceiverFormats(string sourceHandlerName, VideoFormat sourceFormat)
        {
            // Must be stored before the sort below, because the comparison measures candidates
            // against it.
            this.sourceFormat = sourceFormat;

            List<IVideoReceiver> receiversWithSupportedSourceFormat = new List<IVideoReceiver>();
            Dictionary<IVideoReceiver, List<VideoFormat>> unsupportedReceivers = new Dictionary<IVideoReceiver, List<VideoFormat>>();

            LogManager.LogWithCode(logger, 56031, new object[]{ sourceHandlerName, sourceFormat.ToString() });
            foreach (IVideoReceiver receiver in videoReceivers)
            {
                // A receiver with no formats gets no entry in the result at all, not even null.
                if (receiver.ReceiveFormats == null || receiver.ReceiveFormats.Count == 0)
                {
                    LogManager.LogWithCode(logger, 56032, new object[]{ receiver.GetType().Name });
                    continue;
                }

                // Sorts a copy so the receiver's own list keeps its order. After sorting,
                // candidates run from Uncompressed through H264, H263_plus and H263, then by
                // closeness to the source.
                List<VideoFormat> sortedFormats = new List<VideoFormat>(receiver.ReceiveFormats);
                sortedFormats.Sort(SupportedFormatsComparison);

                bool itemWithSourceFormatFound = false;
                
                int count = 0;
                foreach (VideoFormat format in sortedFormats)
                {
                    count++;
                    LogManager.LogWithCode(logger, 56033, new object[]{ receiver.GetType().Name, count, format.ToString() });
                    // The first sorted format the source supports is enough. Such a receiver later
                    // maps to null, so no target format is chosen for it.
                    if (sourceFormat.Supports(format))
                    {
                        LogManager.LogWithCode(logger, 56034, new object[]{ receiver.GetType().Name });
                        itemWithSourceFormatFound = true;
                        receiversWithSupportedSourceFormat.Add(receiver);
                        break;
                    }
                }

                if (!itemWithSourceFormatFound)
                {
                    // The receiver is kept with its sorted list, whose order decides ties in
                    // GetOptimalFormats.
                    unsupportedReceivers.Add(receiver, sortedFormats);
                }
            }

            Dictionary<IVideoReceiver, VideoFormat> preferredFormats = GetOptimalFormats(unsupportedReceivers);

            // Example: if receiver X prefers format A, Y prefers B, and B supports A, only B
            // survives, and both X and Y are later matched to it.
            ConcurrentHashSet<VideoFormat> formats = FilterDuplicateFormats(preferredFormats);

            Dictionary<IVideoReceiver, VideoFormat> selectedFormats = new Dictionary<IVideoReceiver, VideoFormat>();
            foreach (VideoFormat format in formats)
            {
                VideoFormat codecFormat = CreateCodecFormat(format);
                // A receiver takes the codec format of the first distinct format that supports its
                // preferred one. A receiver whose preferred format is covered by none of them is
                // left out of the result.
                foreach (IVideoReceiver receiver in preferredFormats.Keys)
                {
                    if (format.Supports(preferredFormats[receiver]) && !selectedFormats.ContainsKey(receiver))
                    {
                        selectedFormats[receiver] = codecFormat;
                    }
                }
            }

            // These are added last with null; they are not keys of preferredFormats, so they
            // cannot already be in selectedFormats.
            foreach (IVideoReceiver receiver in receiversWithSupportedSourceFormat)
            {
                selectedFormats.Add(receiver, null);
            }

            LogManager.LogWithCode(logger, 56035, new object[]{ sourceHandlerName, selectedFormats.Count });
            return selectedFormats;
        }

        /// <summary>
        /// Fills the open or excessive fields of a target format from the source. Example: with a
        /// source at 30 fps, a target of 0 or 60 fps gives 30, while 15 stays 15. For H264 the
        /// bitrate is capped by the value derived from quality, resolution and framerate: a target
        /// of 2000 with a derived 1500 gives 1500, and a target of 0 also gives 1500.
        /// </summary>
        private VideoFormat CreateCodecFormat(VideoFormat destFormat)
        {
            Resolution destResolution = destFormat.Resolution;
            double destFramerate = destFormat.MaxFramerate;
            int destBitrate = destFormat.MaxBitrate;

            if (destResolution == null) { destResolution = sourceFormat.Resolution; }
            if (destFramerate == 0 || destFramerate > sourceFormat.MaxFramerate) { destFramerate = sourceFormat.MaxFramerate; }

            H264VideoFormat h264Format = destFormat as H264VideoFormat;
            if (h264Format != null)
            {
                int maxProfileBitrate = VideoQualityConverter.ConvertToBitrate(h264Format.Quality, destResolution.Width, destResolution.Height, destFramerate);
                if (destBitrate == 0 || maxProfileBitrate < destBitrate) { destBitrate = maxProfileBitrate; }
            }

            return destFormat.Modify(destResolution, destFramerate, destBitrate);
        }
        /// <summary>
        /// Reduces the chosen formats to a set in which a format that supports another replaces it.
        /// Example: A is added first; if B then arrives and B supports A, A is removed and B added.
        /// If instead A supports B, B is not added. A format related to no accepted one is added as
        /// new.
        /// </summary>
        private static ConcurrentHashSet<VideoFormat> FilterDuplicateFormats(Dictionary<IVideoReceiver, VideoFormat> optimalFormats)
        {
            ConcurrentHashSet<VideoFormat> distinctFormats = new ConcurrentHashSet<VideoFormat>();
            foreach (VideoFormat format in optimalFormats.Values)
            {
                bool isSupported = false;
                foreach (VideoFormat accepted in distinctFormats)
                {
                    // The same instance, chosen for several receivers, is skipped here rather than
                    // tested against itself with Supports.
                    if (format == accepted) { continue; }

                    if (format.Supports(accepted))
                    {
                        distinctFormats.TryRemove(accepted);
                        distinctFormats.TryAdd(format);
                        isSupported = true;
                    }
                    else if (accepted.Supports(format))
                    {
                        isSupported = true;
                    }
                }
                if (!isSupported) { distinctFormats.TryAdd(format); }
            }

            return distinctFormats;
        }
        /// <summary>
        /// For each receiver, picks the candidate from its sorted list that supports formats of the
        /// most receivers in the map. Example: with receivers X, Y and Z, a candidate of X that
        /// supports some format of X and some of Z scores 2. Only a strictly higher score replaces
        /// the current pick, so ties go to the earlier, better-sorted candidate. If every score is
        /// 0, the receiver maps to null.
        /// </summary>
        private Dictionary<IVideoReceiver, VideoFormat> GetOptimalFormats(Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats)
        {
            Dictionary<IVideoReceiver, VideoFormat> result = new Dictionary<IVideoReceiver, VideoFormat>();
            foreach (IVideoReceiver receiver in preferredFormats.Keys)
            {
                int maxReceiverSupport = 0;
                VideoFormat bestFormat = null;

                foreach (VideoFormat format in preferredFormats[receiver])
                {
                    int receiverSupport = GetSupportedReceivers(format, preferredFormats);
                    
                    if (receiverSupport > maxReceiverSupport)
                    {
                        bestFormat = format;
                        maxReceiverSupport = receiverSupport;
                    }
                }

                if (bestFormat != null)
                {
                    LogManager.LogWithCode(logger, 56036, new object[] { receiver.GetType().Name, bestFormat.ToString() });
                }
                else
                {
                    LogManager.LogWithCode(logger, 56037, new object[] { receiver.GetType().Name });
                }

                result.Add(receiver, bestFormat);
            }

            return result;
        }

        /// <summary>
        /// Counts receivers, not formats: the inner break stops at the first matching format, so
        /// each receiver adds at most 1.
        /// </summary>
        private int GetSupportedReceivers(VideoFormat formatToSupport, Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats)
        {
            int supportedCount = 0;
            foreach (List<VideoFormat> receiverFormats in preferredFormats.Values)
            {
                foreach (VideoFormat receiverFormat in receiverFormats)
                {
                    if (formatToSupport.Supports(receiverFormat))
                    {
                        supportedCount++;
                        break;
                    }
                }
            }
            return supportedCount;
        }

        /// <summary>
        /// Orders candidates best first for the sort. Codecs rank Uncompressed, H264, H263_plus,
        /// then H263; two different codecs outside that list fall through to the later tests. A
        /// null resolution, or a zero framerate or bitrate, sorts ahead of a set value.
        /// </summary>
        private int SupportedFormatsComparison(VideoFormat format1, VideoFormat format2)
        {
            if (format1.CodecType != format2.CodecType)
            {
                if (format1.CodecType == VideoType.Uncompressed) { return -1; }
                if (format2.CodecType == VideoType.Uncompressed) { return 1; }

                if (format1.CodecType == VideoType.H264) { return -1; }
                if (format2.CodecType == VideoType.H264) { return 1; }

                if (format1.CodecType == VideoType.H263_plus) { return -1; }
                if (format2.CodecType == VideoType.H263_plus) { return 1; }

                if (format1.CodecType == VideoType.H263) { return -1; }
                if (format2.CodecType == VideoType.H263) { return 1; }
            }

            if (format1.Resolution == null && format2.Resolution != null) { return -1; }
            if (format2.Resolution == null && format1.Resolution != null) { return 1; }

            // Assumes sourceFormat.Resolution is not null whenever both candidates have one. Equal
            // resolutions leave the order to the frame rate and bitrate.
            if (format1.Resolution != null && format2.Resolution != null && format1.Resolution != format2.Resolution)
            {
                // A resolution with the source's aspect ratio wins over one without. If both or
                // neither match, the one GetClosest returns for the source wins.
                if (sourceFormat.Resolution.Ratio == format1.Resolution.Ratio && sourceFormat.Resolution.Ratio != format2.Resolution.Ratio) { return -1; }
                if (sourceFormat.Resolution.Ratio == format2.Resolution.Ratio && sourceFormat.Resolution.Ratio != format1.Resolution.Ratio) { return 1; }

                Resolution closestResolution = sourceFormat.Resolution.GetClosest(format1.Resolution, format2.Resolution);
                if (closestResolution == format1.Resolution) { return -1; }
                if (closestResolution == format2.Resolution) { return 1; }
            }

            if (format1.MaxFramerate == 0 && format2.MaxFramerate != 0) { return -1; }
            if (format2.MaxFramerate == 0 && format1.MaxFramerate != 0) { return 1; }

            // Example: with a source at 30 fps and candidates at 25 and 60, the distances are 5
            // and 30, so 25 comes first.
            if (Math.Abs(sourceFormat.MaxFramerate - format1.MaxFramerate) < Math.Abs(sourceFormat.MaxFramerate - format2.MaxFramerate)) { return -1; }
            if (Math.Abs(sourceFormat.MaxFramerate - format1.MaxFramerate) > Math.Abs(sourceFormat.MaxFramerate - format2.MaxFramerate)) { return 1; }

            if (format1.MaxFramerate == 0 && format2.MaxFramerate != 0) { return -1; }
            if (format2.MaxFramerate == 0 && format1.MaxFramerate != 0) { return 1; }

            if (format1.MaxBitrate == 0 && format2.MaxBitrate != 0) { return -1; }
            if (format2.MaxBitrate == 0 && format1.MaxBitrate != 0) { return 1; }

            // When all else is equal, the higher bitrate comes first.
            if (format1.MaxBitrate > format2.MaxBitrate) { return -1; }
            if (format1.MaxBitrate < format2.MaxBitrate) { return 1; }

            return 0;
        }
    }
}

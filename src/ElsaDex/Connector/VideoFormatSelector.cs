/*
 * Works out, for a set of video receivers, which encoded format to produce for each one from a
 * single source format. GetReceiverFormats sorts each receiver's accepted formats by preference
 * and gives receivers the source already suits a null entry. For the others, it scores each
 * candidate by how many receivers it can serve and merges the winners so that a format covering
 * another replaces it. It then fills in each kept format from the source with CreateCodecFormat.
 * The sourceFormat field is set at the start of each call and read by the comparer and by
 * CreateCodecFormat.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

using Ozeki.VoIP;
using Ozeki.VoIP.Media;
using Ozeki.Media;
using Ozeki.Media.MediaHandlers;
using Ozeki.Media.Codec.H264;
using Ozeki.Media.Video;
using Ozeki.Common.Concurrent;

namespace ElsaDex.Connector
{
    class VideoFormatSelector
    {
        /// <summary>
        /// Enumerated afresh on each call, so changes to the underlying collection show up in the
        /// next result.
        /// </summary>
        private readonly IEnumerable<IVideoReceiver> videoReceivers;
        /// <summary>
        /// Replaced by every GetReceiverFormats call before any sorting, so the comparer and
        /// CreateCodecFormat always see the latest source.
        /// </summary>
        private VideoFormat sourceFormat;

        public VideoFormatSelector(IEnumerable<IVideoReceiver> videoReceivers)
        {
            this.videoReceivers = videoReceivers;
        }

        /// <summary>
        /// Maps each receiver to the format to encode for it, where null means the source can go as
        /// it is. A receiver with no receive formats gets no entry, and neither does one whose
        /// chosen format no kept format supports. A receiver listed twice makes a Dictionary.Add
        /// throw.
        /// </summary>
        public Dictionary<IVideoReceiver, VideoFormat> GetReceiverFormats(VideoFormat sourceFormat)
        {
            this.sourceFormat = sourceFormat;
            List<IVideoReceiver> canReceiveDirect = new List<IVideoReceiver>();

            Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats = new Dictionary<IVideoReceiver, List<VideoFormat>>();
            foreach (IVideoReceiver videoReceiver in videoReceivers)
            {
                IVideoReceiver receiver = videoReceiver;
                if (receiver.ReceiveFormats == null || receiver.ReceiveFormats.Count == 0)
                {
                    continue;
                }

                // Sorting a copy leaves the receiver's own list untouched and puts the most
                // preferred format first.
                List<VideoFormat> orderedFormatsOfReceiver = new List<VideoFormat>(receiver.ReceiveFormats);
                orderedFormatsOfReceiver.Sort(SupportedFormatsComparison);

                bool isSupportedDirect = false;
                foreach (VideoFormat rxFormat in orderedFormatsOfReceiver)
                {
                    if (sourceFormat.Supports(rxFormat))
                    {
                        isSupportedDirect = true;
                        canReceiveDirect.Add(receiver);
                        break;
                    }
                }
                if (!isSupportedDirect)
                {
                    preferredFormats.Add(receiver, orderedFormatsOfReceiver);
                }
            }

            Dictionary<IVideoReceiver, VideoFormat> optimalFormats = GetOptimalFormats(preferredFormats);
            var optimalCodecFormatsSet = FilterDuplicateFormats(optimalFormats);
            Dictionary<IVideoReceiver, VideoFormat> receiverFormats = new Dictionary<IVideoReceiver, VideoFormat>();
            // A receiver covered by several kept formats gets the first one met in the set's
            // enumeration, because ContainsKey blocks later ones.
            foreach (VideoFormat format in optimalCodecFormatsSet)
            {
                VideoFormat modifiedFormat = CreateCodecFormat(format);

                foreach (IVideoReceiver receiver in optimalFormats.Keys)
                {
                    if (format.Supports(optimalFormats[receiver]))
                    {
                        if (!receiverFormats.ContainsKey(receiver))
                        {
                            receiverFormats[receiver] = modifiedFormat;
                        }
                    }
                }
            }
            // Direct receivers never entered optimalFormats, so adding them last cannot collide
            // with an earlier entry.
            foreach (IVideoReceiver receiver in canReceiveDirect)
            {
                receiverFormats.Add(receiver, null);
            }
            return receiverFormats;
        }

        /// <summary>
        /// Fills gaps in a target format from the source. A missing resolution becomes the
        /// source's, and a frame rate of 0 or above the source's becomes the source's, so 60
        /// against a 30 fps source yields 30. For H.264, the bitrate is then capped by the one
        /// derived from quality at that resolution and rate.
        /// </summary>
        private VideoFormat CreateCodecFormat(VideoFormat destFormat)
        {
            var resolution = destFormat.Resolution;
            var framerate = destFormat.MaxFramerate;
            var bitrate = destFormat.MaxBitrate;
            if (resolution == null)
            {
                resolution = sourceFormat.Resolution;
            }
            if (framerate == 0 || framerate > sourceFormat.MaxFramerate)
            {
                framerate = sourceFormat.MaxFramerate;
            }
            var oldH264format = destFormat as H264VideoFormat;
            if (oldH264format != null)
            {
                var bitrateFromQuality = Ozeki.Media.Video.VideoQualityConverter.ConvertToBitrate(
                    oldH264format.Quality, resolution.Width, resolution.Height, framerate);
                // The quality-derived bitrate can only lower the cap, never raise it; 0 is no cap.
                if (bitrate == 0 || bitrateFromQuality < bitrate)
                {
                    bitrate = bitrateFromQuality;
                }
            }
            return destFormat.Modify(resolution, framerate, bitrate);
        }

        /// <summary>
        /// Reduces the chosen formats to a set where none is supported by another. A new format
        /// that supports an existing one replaces it, and one that an existing format supports is
        /// dropped. Otherwise it is added. An existing value equal by == is skipped, so TryAdd runs
        /// again for it.
        /// </summary>
        private static ConcurrentHashSet<VideoFormat> FilterDuplicateFormats(Dictionary<IVideoReceiver, VideoFormat> optimalFormats)
        {
            var resultFormats = new ConcurrentHashSet<VideoFormat>();
            foreach (VideoFormat newFormat in optimalFormats.Values)
            {

                bool isDuplicate = false;
                foreach (VideoFormat existingFormat in resultFormats)
                {
                    if (newFormat == existingFormat)
                    {
                        continue;
                    }
                    if (newFormat.Supports(existingFormat))
                    {
                        resultFormats.TryRemove(existingFormat);
                        resultFormats.TryAdd(newFormat);
                        isDuplicate = true;
                    }
                    else if (existingFormat.Supports(newFormat))
                    {
                        isDuplicate = true;
                    }
                }
                if (!isDuplicate)
                {
                    resultFormats.TryAdd(newFormat);
                }
            }
            return resultFormats;
        }

        /// <summary>
        /// For each receiver, picks the format from its sorted list that the most receivers can
        /// take. The test is strictly greater, so on a tie the earlier, more preferred format wins,
        /// and if every score is 0 the entry is null.
        /// </summary>
        private Dictionary<IVideoReceiver, VideoFormat> GetOptimalFormats(Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats)
        {
            Dictionary<IVideoReceiver, VideoFormat> result = new Dictionary<IVideoReceiver, VideoFormat>();
            foreach (IVideoReceiver receiver in preferredFormats.Keys)
            {
                int currentScore = 0;
                VideoFormat bestFormat = null;
                foreach (VideoFormat format in preferredFormats[receiver])
                {
                    int score = GetSupportedReceivers(format, preferredFormats);
                    if (score > currentScore)
                    {
                        bestFormat = format;
                        currentScore = score;
                    }
                }
                Debug.WriteLine("Best format: " + bestFormat);
                result.Add(receiver, bestFormat);
            }
            return result;
        }

        /// <summary>
        /// Counts the receivers, the scored one included, that have at least one format
        /// formatToSupport supports; the break counts each receiver once. With three receivers
        /// where two lists hold such a format, the score is 2.
        /// </summary>
        private int GetSupportedReceivers(VideoFormat formatToSupport, Dictionary<IVideoReceiver, List<VideoFormat>> preferredFormats)
        {
            int score = 0;
            foreach (List<VideoFormat> formatsOfReceiver in preferredFormats.Values)
            {
                foreach (VideoFormat format in formatsOfReceiver)
                {
                    if (formatToSupport.Supports(format))
                    {
                        score++;
                        break;
                    }
                }
            }
            return score;
        }

        /// <summary>
        /// Orders formats most preferred first. Codecs rank Uncompressed, H264, H263_plus, H263,
        /// then others. Next comes a null resolution, then the source's aspect ratio, then
        /// whichever resolution GetClosest picks. After that, a frame rate of 0 or one nearer the
        /// source's wins, then a bitrate of 0 or a higher one.
        /// </summary>
        private int SupportedFormatsComparison(VideoFormat format1, VideoFormat format2)
        {
            if (format1.CodecType != format2.CodecType)
            {
                if (format1.CodecType == VideoType.Uncompressed) return -1;
                else if (format2.CodecType == VideoType.Uncompressed) return 1;

                if (format1.CodecType == VideoType.H264) return -1;
                else if (format2.CodecType == VideoType.H264) return 1;

                if (format1.CodecType == VideoType.H263_plus) return -1;
                else if (format2.CodecType == VideoType.H263_plus) return 1;

                if (format1.CodecType == VideoType.H263) return -1;
                else if (format2.CodecType == VideoType.H263) return 1;
            }
            if (format1.Resolution == null && format2.Resolution != null) return -1;
            else if (format2.Resolution == null && format1.Resolution != null) return 1;
            // Equal resolutions leave the order to the frame rate and bitrate.
            else if (format1.Resolution != null && format2.Resolution != null && format1.Resolution != format2.Resolution)
            {
                // When both resolutions are set and differ, sourceFormat.Resolution is
                // dereferenced, so the source needs a resolution here.
                if (sourceFormat.Resolution.Ratio == format1.Resolution.Ratio && sourceFormat.Resolution.Ratio != format2.Resolution.Ratio) return -1;
                if (sourceFormat.Resolution.Ratio == format2.Resolution.Ratio && sourceFormat.Resolution.Ratio != format1.Resolution.Ratio) return 1;
                Resolution closest = sourceFormat.Resolution.GetClosest(format1.Resolution, format2.Resolution);
                if (closest == format1.Resolution) return -1;
                else if (closest == format2.Resolution) return 1;
            }
            if (format1.MaxFramerate == 0 && format2.MaxFramerate != 0) return -1;
            else if (format2.MaxFramerate == 0 && format1.MaxFramerate != 0) return 1;
            else if (Math.Abs(sourceFormat.MaxFramerate - format1.MaxFramerate) < Math.Abs(sourceFormat.MaxFramerate - format2.MaxFramerate)) return -1;
            else if (Math.Abs(sourceFormat.MaxFramerate - format1.MaxFramerate) > Math.Abs(sourceFormat.MaxFramerate - format2.MaxFramerate)) return 1;
            else if (format1.MaxFramerate == 0 && format2.MaxFramerate != 0) return -1;
            else if (format2.MaxFramerate == 0 && format1.MaxFramerate != 0) return 1;
            else if (format1.MaxBitrate == 0 && format2.MaxBitrate != 0) return -1;
            else if (format2.MaxBitrate == 0 && format1.MaxBitrate != 0) return 1;
            else if (format1.MaxBitrate > format2.MaxBitrate) return -1;
            else if (format1.MaxBitrate < format2.MaxBitrate) return 1;

            // Formats equal on every key keep no defined order, since List.Sort is not stable.
            return 0;
        }
    }
}

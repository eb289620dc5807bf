/*
 * Checks the H.264, H.263 and MPEG-4 codec wrappers, the H.264 SPS parser and format table, the
 * video player wrapper and the AV file reader against generated pictures and against streams and
 * pictures made by an ffmpeg executable on the PATH. Helpers build gradient pictures of 3 bytes
 * per pixel, split Annex B streams into NAL units and measure the mean byte difference between two
 * pictures, which serves as the quality bar for lossy round trips. The ffmpeg tests write an
 * encoded file to the temp folder, let ffmpeg decode it to raw bgr24, and compare that with what
 * the code under test decodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ozeki.Common.Exceptions;
using Ozeki.IPPWrapper.Util;
using Ozeki.Media;
using Ozeki.Media.Codec.H263;
using Ozeki.Media.Codec.H264;
using Ozeki.Media.MediaHandlers;
using Ozeki.Media.Video;
using Xunit;

namespace VELVENIX.Tests
{
    public class VideoCodecTests
    {
        /// <summary>
        /// A picture of soft gradients, 3 bytes per pixel.
        /// </summary>
        internal static byte[] Picture(int width, int height)
        {
            // Values stay within a byte: at 320 by 240 the corner pixel x 319, y 239 gives 199 +
            // 49 = 248.
            return MediaCoreTests.Frame(width, height, (x, y) => (byte)(x * 200 / width + y * 50 / height)).Data;
        }

        /// <summary>
        /// The mean absolute difference per byte; both arrays must have the same length, and two
        /// empty arrays give 0 / 0, which is NaN and fails every "less than" check.
        /// </summary>
        internal static double MeanDifference(byte[] a, byte[] b)
        {
            Assert.Equal(a.Length, b.Length);
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
                sum += Math.Abs(a[i] - b[i]);
            return sum / a.Length;
        }

        /// <summary>
        /// The NAL units of an Annex B stream, without their start codes.
        /// </summary>
        internal static List<byte[]> NalUnits(byte[] stream)
        {
            // A four-byte start code 00 00 00 01 is found through its last three bytes, so each
            // recorded offset is the first byte of a unit.
            var starts = new List<int>();
            for (int i = 0; i + 2 < stream.Length; i++)
                if (stream[i] == 0 && stream[i + 1] == 0 && stream[i + 2] == 1)
                    starts.Add(i + 3);
            var units = new List<byte[]>();
            for (int n = 0; n < starts.Count; n++)
            {
                // A unit ends three bytes before the next unit's start, then loses trailing zeros:
                // in 00 00 00 01 A B 00 00 00 01 C the first unit ends at index 7, the zero at 6
                // is dropped, and A B is left. The last unit runs to the end of the stream with
                // any trailing zeros kept.
                int end = n + 1 < starts.Count ? starts[n + 1] - 3 : stream.Length;
                while (n + 1 < starts.Count && stream[end - 1] == 0) end--;
                units.Add(stream.Skip(starts[n]).Take(end - starts[n]).ToArray());
            }
            return units;
        }

        private static void Run(string program, string arguments)
        {
            // There is no timeout here; a hanging tool blocks the test, and any nonzero exit code
            // fails it.
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Frame n of a picture of soft gradients with a bright square moving to the right.
        /// </summary>
        internal static byte[] MovingPicture(int width, int height, int n)
        {
            // A 40 by 40 square of value 240 starts at x 20 and moves 12 pixels per frame, so
            // frame 9 covers x 128 to 167, still inside a 320-pixel width.
            return MediaCoreTests.Frame(width, height, (x, y) =>
                x >= 20 + 12 * n && x < 60 + 12 * n && y >= 40 && y < 80 ? (byte)240 : (byte)(x * 200 / width + y * 50 / height)).Data;
        }

        /// <summary>
        /// The pictures of a file that Debian's ffmpeg decodes, 3 bytes per pixel.
        /// </summary>
        private static byte[] FFmpegPictures(string file, string format)
        {
            // All pictures are written one after another as raw bgr24 to a ".bgr" file beside the
            // input, overwriting one already there.
            Run("ffmpeg", "-v error -y -f " + format + " -i " + file + " -f rawvideo -pix_fmt bgr24 " + file + ".bgr");
            return File.ReadAllBytes(file + ".bgr");
        }

        [Fact]
        public void CodecH264EncodesAnnexBAndDecodesMovingPicturesBack()
        {
            using (var codec = new CodecH264())
            {
                Assert.True(codec.SetEncoderConfig(320, 240, 25, 0.2));
                for (int n = 0; n < 10; n++)
                {
                    byte[] picture = MovingPicture(320, 240, n);
                    byte[] encoded = codec.Encode(picture);
                    // Every encoded frame starts with a four-byte start code.
                    Assert.Equal(new byte[] { 0, 0, 0, 1 }, encoded.Take(4).ToArray());

                    List<byte[]> units = NalUnits(encoded);
                    if (n == 0)
                    {
                        // The SPS is the unit whose low 5 bits of the first byte are 7; profile 66
                        // is Baseline.
                        var sps = new H264Sps(units.First(u => (u[0] & 31) == 7));
                        Assert.Equal(320u, sps.Width);
                        Assert.Equal(240u, sps.Height);
                        Assert.Equal(66u, sps.ProfileIdc);
                        Assert.Equal(25, sps.FrameRate, 3);
                    }

                    byte[] decoded = null;
                    // Decode may give null for a unit that does not finish a picture, so the last
                    // picture is kept; if no unit gives one, decoded stays null and MeanDifference
                    // fails.
                    foreach (byte[] unit in units)
                        decoded = codec.Decode(unit) ?? decoded;
                    Assert.True(MeanDifference(picture, decoded) < 8);
                }
                Assert.Equal(320, codec.GetDecoderConfig().Width);
            }
        }

        [Fact]
        public void HighProfileSpsWithScalingListsGivesItsSize()
        {
            // Scaling lists 0 (16 deltas), 1 (ended by its first delta) and 6 (64 deltas), then
            // 20 by 15 macroblocks.
            var sps = new H264Sps(new byte[] { 0x67, 0x64, 0x00, 0x1e, 0xad, 0x84, 0x3f, 0xff, 0xc2, 0x21, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0x74, 0x0a, 0x0f, 0xc8 });
            Assert.Equal(100u, sps.ProfileIdc);
            // 20 macroblocks of 16 pixels across and 15 down give 320 by 240.
            Assert.Equal(320u, sps.Width);
            Assert.Equal(240u, sps.Height);
        }

        [Fact]
        public void H264DecoderPutsSlicesOfFFmpegStreamTogether()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".h264");
            // Each of the 5 pictures is cut into two slices, and no B-frames are used, so decoding
            // order matches display order.
            Run("ffmpeg", "-v error -f lavfi -i testsrc=size=160x120:rate=10 -frames:v 5 -c:v libx264 -bf 0 -x264-params slices=2 -f h264 " + file);
            byte[] expected = FFmpegPictures(file, "h264");
            int size = 160 * 120 * 3;
            // 5 pictures of 160 by 120 at 3 bytes per pixel come to 5 times 57600 bytes.
            Assert.Equal(5 * size, expected.Length);

            var pictures = new List<byte[]>();
            using (var decoder = new H264Decoder())
                foreach (byte[] unit in NalUnits(File.ReadAllBytes(file)))
                {
                    // A picture is expected only once both of its slices are in, so exactly 5 come
                    // out.
                    byte[] picture = decoder.Decode(unit);
                    if (picture != null)
                        pictures.Add(picture);
                }
            Assert.Equal(5, pictures.Count);
            for (int n = 0; n < 5; n++)
                Assert.True(MeanDifference(CodecTests.Slice(expected, n * size, size), pictures[n]) < 2);
        }

        [Fact]
        public void CodecH263PutsModeByteAndDecodesBack()
        {
            using (var codec = new CodecH263())
            {
                Assert.True(codec.SetEncoderConfig(176, 144, 15, 0.5));
                byte[] picture = Picture(176, 144);
                byte[] encoded = codec.Encode(picture);
                // The output starts with a byte of 3 and then the two zero bytes that begin the
                // H.263 picture header.
                Assert.Equal(3, encoded[0]);
                Assert.Equal(0, encoded[1]);
                Assert.Equal(0, encoded[2]);

                byte[] decoded = codec.Decode(encoded);
                // Decode takes the encoder's output, leading byte included.
                Assert.True(MeanDifference(picture, decoded) < 10);
                Assert.Equal(144, codec.GetDecoderConfig().Height);

                // A size the encoder refuses leaves it unready until a size is set again.
                Assert.False(codec.SetEncoderConfig(170, 130, 15, 0.5));
                Assert.Null(codec.Encode(picture));
                Assert.True(codec.SetEncoderConfig(176, 144, 15, 0.5));
                Assert.Equal(3, codec.Encode(picture)[0]);
            }
        }

        [Fact]
        public void CodecH263WritesSubQcifThatFFmpegDecodes()
        {
            using (var codec = new CodecH263())
            {
                Assert.True(codec.SetEncoderConfig(128, 96, 15, 0.5));
                byte[] encoded = codec.Encode(Picture(128, 96));
                // The source format, bits 35 to 37 of the picture header, is 1 for sub-QCIF.
                Assert.Equal(1, (encoded[5] >> 2) & 7);
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".h263");
                // The leading byte is left out so ffmpeg reads a plain H.263 stream.
                File.WriteAllBytes(file, encoded.Skip(1).ToArray());
                Assert.Equal(128 * 96 * 3, FFmpegPictures(file, "h263").Length);
            }
        }

        [Fact]
        public void H264EncoderAndMpeg4DecoderWorkOnVideoData()
        {
            var encoder = new H264Encoder();
            // A horizontal gradient where each byte equals the pixel's x.
            VideoData raw = MediaCoreTests.Frame(160, 120, (x, y) => (byte)x);
            using (encoder)
            {
                VideoData encoded = encoder.Encode(raw);
                Assert.Equal(VideoType.H264, encoded.Format.CodecType);
                Assert.Equal(new Resolution(160, 120), encoded.Format.Resolution);
                // The first output must hold an IDR slice, NAL type 5, so it decodes on its own.
                Assert.Contains(NalUnits(encoded.Data), u => (u[0] & 31) == 5);
                // Data that is already H.264 is not encoded again; Encode gives null.
                Assert.Null(encoder.Encode(encoded));

                using (var decoder = new H264Decoder())
                    Assert.True(MeanDifference(raw.Data, decoder.Decode(encoded).Data) < 8);
            }
            // Once disposed, the encoder gives null for both raw bytes and VideoData.
            Assert.Null(encoder.Encode(raw.Data));
            Assert.Null(encoder.Encode(raw));

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".m4v");
            Run("ffmpeg", "-v error -f lavfi -i testsrc=size=160x120:rate=10 -frames:v 5 -c:v mpeg4 -f m4v " + file);
            byte[] stream = File.ReadAllBytes(file), expected = FFmpegPictures(file, "m4v");
            var frames = new List<int>();
            // 00 00 01 B6 starts each MPEG-4 picture, so five pictures give five offsets.
            for (int i = 0; i + 3 < stream.Length; i++)
                if (stream[i] == 0 && stream[i + 1] == 0 && stream[i + 2] == 1 && stream[i + 3] == 0xB6)
                    frames.Add(i);
            Assert.Equal(5, frames.Count);
            // With 0 in front and the stream length at the end, frames[0] to frames[1] holds the
            // stream headers and frames[n] to frames[n + 1] holds picture n.
            frames.Insert(0, 0);
            frames.Add(stream.Length);

            // The stream headers come alone, then each frame, as a stream split at its start codes.
            var format = new VideoFormat(VideoType.MPEG4, 10, new Resolution(160, 120), 0);
            int size = 160 * 120 * 3;
            using (var decoder = new MPEG4Decoder())
            {
                // The headers alone set up the decoder but make no picture.
                Assert.Null(decoder.Decode(new VideoData(format, stream.Take(frames[1]).ToArray(), 0)));
                for (int n = 1; n <= 5; n++)
                {
                    VideoData picture = decoder.Decode(new VideoData(format, stream.Skip(frames[n]).Take(frames[n + 1] - frames[n]).ToArray(), n));
                    Assert.Equal(VideoType.Uncompressed, picture.Format.CodecType);
                    // The timestamp given with the input is carried onto the decoded picture.
                    Assert.Equal(n, picture.Timestamp);
                    Assert.True(MeanDifference(CodecTests.Slice(expected, (n - 1) * size, size), picture.Data) < 2);
                }
            }
        }

        [Fact]
        public void H264FormatsFollowTheLevel()
        {
            List<VideoFormat> formats = H264VideoFormat.GetSupportedVideoFormats(H264Profile.Baseline, 30, 0, 0, 0, VideoQuality.Medium);
            var cif = (H264VideoFormat)formats.Single(f => f.Resolution == new Resolution(352, 288));
            // CIF is 22 by 18 = 396 macroblocks, so a level 3.0 limit of 40500 macroblocks per
            // second allows 40500 / 396, about 102.27 frames per second.
            Assert.Equal(40500.0 / 396, cif.MaxFramerate, 6);
            Assert.Equal(10000000, cif.MaxBitrate);
            // No 1920-wide format is offered at this level.
            Assert.DoesNotContain(formats, f => f.Width == 1920);
            // The CIF format accepts a Main profile format at a higher level but refuses a
            // Baseline one at a lower level.
            Assert.True(cif.Supports(new H264VideoFormat(H264Profile.Main, 31, 0, 0, VideoQuality.Medium, null)));
            Assert.False(cif.Supports(new H264VideoFormat(H264Profile.Baseline, 20, 0, 0, VideoQuality.Medium, null)));
            // At levels 1.3 and 2.0 the limit is 11880 macroblocks per second, and 11880 / 396
            // gives exactly 30.
            foreach (int level in new[] { 13, 20 })
                Assert.Equal(30, H264VideoFormat.GetSupportedVideoFormats(H264Profile.Baseline, level, 0, 0, 0, VideoQuality.Medium)
                    .Single(f => f.Resolution == new Resolution(352, 288)).MaxFramerate, 6);
            // This level and quality leave a single format, and it is H.264.
            Assert.Equal(VideoType.H264, H264VideoFormat.GetSupportedVideoFormats(H264Profile.Baseline, 5, 0, 0, 0, VideoQuality.Low).Single().CodecType);
            // Hex profile ids are profile_idc values: "42" is 66 and "64" is 100.
            Assert.Equal(H264Profile.Baseline, H264ProfileEx.FromHexProfileId("42"));
            Assert.Equal(H264Profile.High, H264ProfileEx.FromHexProfileId("64"));
        }

        [Fact]
        public void PlayerWrapperPlaysOnlyTheNewestFileAndResumesFromPause()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".avi");
            Run("ffmpeg", "-v error -f lavfi -i testsrc=size=160x120:rate=10 -t 3 -c:v mpeg4 " + file);
            var wrapper = new VideoPlayerWrapper();
            var receiver = new ConnectorTests.TestVideoReceiver();
            using (var first = new AVReader(file))
            using (var second = new AVReader(file))
            using (var connector = new MediaConnector())
            {
                connector.Connect(wrapper, receiver);
                wrapper.Init(first);
                wrapper.Start();
                Thread.Sleep(300);
                // A second reader is given while the first is still playing, then the wrapper is
                // started, paused and started again.
                wrapper.Init(second);
                wrapper.Start();
                wrapper.Pause();
                wrapper.Start();
                // Start after Pause must resume, leaving the wrapper not paused.
                Assert.False(wrapper.IsPaused);
                Thread.Sleep(300);
                wrapper.Stop();
                // The short wait lets frames already in flight arrive before the count is taken.
                Thread.Sleep(200);
                int frames = receiver.Received.Count;
                Assert.True(frames > 0);
                Thread.Sleep(400);
                // No frames may arrive once playback has stopped.
                Assert.Equal(frames, receiver.Received.Count);
                wrapper.Dispose();
            }
        }

        [Fact]
        public void AVReaderReadsVideoAndAudioToTheEnd()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".avi");
            // One second of 160 by 120 video at 10 frames per second, with an 8000 Hz tone stored
            // as 16-bit PCM.
            Run("ffmpeg", "-v error -f lavfi -i testsrc=size=160x120:rate=10 -f lavfi -i sine=frequency=1000:sample_rate=8000 -t 1 -c:v mpeg4 -c:a pcm_s16le " + file);
            using (var reader = new AVReader(file))
            {
                Assert.Equal(new AudioFormat(8000, 1, 16, AudioType.PCM), reader.AudioFormat);
                Assert.Equal(new Resolution(160, 120), reader.VideoFormat.Resolution);
                Assert.Equal(10, reader.VideoFormat.MaxFramerate);

                var stamps = new List<double>();
                double stamp;
                byte[] picture;
                while ((picture = reader.GetNextVideoData(out stamp)) != null)
                {
                    Assert.Equal(160 * 120 * 3, picture.Length);
                    stamps.Add(stamp);
                }
                Assert.Equal(10, stamps.Count);
                // 10 pictures at 10 per second put the last one at 9 / 10 = 0.9 seconds.
                Assert.Equal(0.9, stamps[9], 6);

                int audioBytes = 0;
                byte[] audio;
                while ((audio = reader.GetNextAudioData()) != null)
                    audioBytes += audio.Length;
                // 8000 samples of 2 bytes each give 16000 bytes.
                Assert.Equal(16000, audioBytes);
            }
            // Opening a missing file throws a MediaException that carries error code 20017.
            var missing = Assert.Throws<MediaException>(() => new AVReader(file + ".none"));
            Assert.Equal(20017, missing.ErrorCode);
        }
    }
}

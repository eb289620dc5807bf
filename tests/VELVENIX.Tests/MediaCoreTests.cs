/*
 * Checks single media handlers on their own: a forwarder, a stereo mixer, a motion detector, a
 * snapshot taker, a bitmap resizer, three media buffer kinds, and value equality of audio formats,
 * video formats and resolutions. Frame builds grey uncompressed test frames from a per-pixel
 * function, and ConnectorTests uses it too. ArrayFill supplies the short-array helpers for
 * building constant PCM buffers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Ozeki.Media;
using Ozeki.Media.MediaHandlers;
using Ozeki.Media.MediaHandlers.Video;
using Ozeki.Media.Video;
using Ozeki.Media.Video.Converters;
using Xunit;

namespace VELVENIX.Tests
{
    public class MediaCoreTests
    {
        /// <summary>
        /// Pixels are stored row by row, three equal bytes each, so the frame is grey. Pixel (1,2)
        /// of an 8-wide frame starts at (2 × 8 + 1) × 3 = 51. The format is uncompressed at 5 fps.
        /// </summary>
        internal static VideoData Frame(int width, int height, Func<int, int, byte> pixel)
        {
            var data = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    data[(y * width + x) * 3] = pixel(x, y);
                    data[(y * width + x) * 3 + 1] = pixel(x, y);
                    data[(y * width + x) * 3 + 2] = pixel(x, y);
                }
            return new VideoData(new VideoFormat(VideoType.Uncompressed, 5, new Resolution(width, height), 0), data, 0);
        }

        [Fact]
        public void AudioForwarderPassesFramesOnUnchanged()
        {
            var forwarder = new AudioForwarder();
            var sent = new List<AudioData>();
            forwarder.MediaDataSent += (s, d) => sent.Add(d);
            // The forwarder must raise MediaDataSent with the same object it received, not a copy.
            var frame = new AudioData(new AudioFormat(8000, 1, 16), new byte[320], 40);
            forwarder.OnDataReceived(this, frame);
            Assert.Same(frame, Assert.Single(sent));
        }

        [Fact]
        public void StereoMixerInterleavesLeftAndSilence()
        {
            var mixer = new StereoMixer();
            var packets = new List<AudioData>();
            var got = new ManualResetEventSlim();
            // The mixer can send silent packets, so only a packet whose first byte is non-zero,
            // one carrying left-channel samples, releases the wait. The list is locked because it
            // is read again after the wait.
            mixer.MediaDataSent += (s, d) =>
            {
                lock (packets) packets.Add(d);
                if (d.Data[0] != 0) got.Set();
            };
            var left = new ConnectorTests.TestAudioSender();
            var right = new ConnectorTests.TestAudioSender();
            using (var connector = new MediaConnector())
            {
                connector.Connect(left, mixer.LeftChannel);
                connector.Connect(right, mixer.RightChannel);
                // Only the left input gets data, so the right half of every stereo sample must
                // come out as silence.
                left.Send(new AudioData(new AudioFormat(8000, 1, 16), new short[160].Fill(1000).ToByteArray(), 0));
                Assert.True(got.Wait(2000));
            }
            mixer.Dispose();

            AudioData mixed;
            lock (packets) mixed = packets.Find(p => p.Data[0] != 0);
            // The 160 mono samples become 320 interleaved samples: even indexes hold the left
            // value, 1000, and odd indexes hold the right value, 0.
            Assert.Equal(2, mixed.Format.Channels);
            short[] samples = Ozeki.Common.Converters.ToShortArray(mixed.Data);
            Assert.Equal(320, samples.Length);
            for (int i = 0; i < samples.Length; i += 2)
            {
                Assert.Equal(1000, samples[i]);
                Assert.Equal(0, samples[i + 1]);
            }
        }

        [Fact]
        public void MotionDetectorReportsMotionHighlightsAndStops()
        {
            // Highlight mode makes a frame with motion leave the detector altered, which the
            // NotEqual check relies on.
            var detector = new MotionDetector { HighlightMotion = HighlightMotion.Highlight };
            var events = new List<bool>();
            var passed = new List<VideoData>();
            detector.MotionDetection += (s, e) => events.Add(e.Detection);
            detector.MediaDataSent += (s, d) => passed.Add(d);
            detector.Start();

            VideoData still = Frame(160, 160, (x, y) => 40);
            VideoData moved = Frame(160, 160, (x, y) => (byte)(x < 32 && y < 32 ? 250 : 40));
            detector.OnDataReceived(this, still);
            detector.OnDataReceived(this, moved);
            Assert.Equal(new[] { true }, events);
            Assert.NotEqual(moved.Data, passed[passed.Count - 1].Data);

            // The return to the still frame must raise one event with Detection false.
            detector.OnDataReceived(this, still);
            Assert.Equal(new[] { true, false }, events);

            // After Stop, no event is raised and the frame passes through as the same object.
            detector.Stop();
            detector.OnDataReceived(this, moved);
            Assert.Equal(2, events.Count);
            Assert.Same(moved, passed[passed.Count - 1]);

            // 0.04 equals the changed 32×32 square's share of the 160×160 frame: 1024 / 25600.
            var impl = new MotionDetectorImpl { PixelIntensitySensitivy = 30, PixelAmountSensitivy = 0.3 };
            impl.ProcessFrame(still.Data, 160, 160);
            impl.ProcessFrame(moved.Data, 160, 160);
            Assert.Equal(16.0 / 400, impl.MotionLevel, 6);
        }

        [Fact]
        public void SnapshotHandlerTakesNextFrameTwice()
        {
            var handler = new SnapshotHandler();
            IVideoReceiver receiver = handler;
            int frame = 0;
            var feeding = new CancellationTokenSource();
            // The feeder puts the running counter n, cast to a byte, at pixel (1,2) and keeps
            // sending frames every 5 ms until cancelled, so each TakeSnapshot has a frame to take.
            Task feeder = Task.Run(() =>
            {
                while (!feeding.IsCancellationRequested)
                {
                    int n = Interlocked.Increment(ref frame);
                    receiver.OnDataReceived(this, Frame(8, 4, (x, y) => (byte)(x == 1 && y == 2 ? n : 0)));
                    Thread.Sleep(5);
                }
            });

            Snapshot first = handler.TakeSnapshot();
            Snapshot second = handler.TakeSnapshot();
            feeding.Cancel();
            feeder.Wait();

            Assert.NotNull(first);
            Assert.NotNull(second);
            // The snapshot must keep the 8×4 size. The marked pixel is non-zero and its neighbour
            // is zero, so pixel positions come through unshifted.
            var image = (Bitmap)second.ToImage();
            Assert.Equal(new Size(8, 4), image.Size);
            Assert.NotEqual(0, image.GetPixel(1, 2).R);
            Assert.Equal(0, image.GetPixel(2, 2).R);
        }

        [Fact]
        public void BitmapResizerFitsFrameIntoItsSize()
        {
            // An 80×40 frame scaled into 40×40 keeps its shape: the top-left byte is 0, a padding
            // pixel, while the centre pixel (20,20), at index (20 × 40 + 20) × 3 = 2460, keeps the
            // value 200. A compressed H264 frame cannot be resized, so Resize returns null.
            var resizer = new BitmapResizer(40, 40);
            VideoData result = resizer.Resize(Frame(80, 40, (x, y) => 200));
            Assert.Equal(new Resolution(40, 40), result.Format.Resolution);
            Assert.Equal(40 * 40 * 3, result.Data.Length);
            Assert.Equal(0, result.Data[0]);
            Assert.Equal(200, result.Data[(20 * 40 + 20) * 3]);
            Assert.Null(resizer.Resize(new VideoData(new VideoFormat(VideoType.H264), new byte[10], 0)));
        }

        [Theory]
        [InlineData(MediaBufferType.JitterBuffer)]
        [InlineData(MediaBufferType.PacketQueue)]
        [InlineData(MediaBufferType.Stream)]
        public void MediaBufferGivesFixedPiecesInOrder(MediaBufferType type)
        {
            // Every buffer kind gives 4-byte pieces in order. Three bytes are too few for one
            // piece. After nine bytes in all, two pieces come out and one byte is left, which Get
            // returns null for but Get(4) returns on its own.
            IMediaBuffer buffer = MediaBuffer.Create(type, 4);
            buffer.Put(new byte[] { 1, 2, 3 });
            Assert.Null(buffer.Get());
            buffer.Put(new byte[] { 4, 5, 6, 7, 8, 9 });
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer.Get());
            Assert.Equal(new byte[] { 5, 6, 7, 8 }, buffer.Get());
            Assert.Null(buffer.Get());
            Assert.Equal(new byte[] { 9 }, buffer.Get(4));
        }

        [Fact]
        public void FormatsAreValueKeys()
        {
            var formats = new Dictionary<AudioFormat, int> { { new AudioFormat(16000, 1, 16), 1 } };
            // The short constructor equals the long one with 20, PCM and 0, so the two work as the
            // same dictionary key.
            Assert.True(formats.ContainsKey(new AudioFormat(16000, 1, 16, 20, AudioType.PCM, 0)));
            Assert.True(new AudioFormat(8000, 1, 16) != new AudioFormat(8000, 2, 16));
            Assert.Equal(320, new AudioFormat(8000, 1, 16).GetByteSize());

            var sizes = new Dictionary<Resolution, int> { { new Resolution(4, 3), 1 } };
            Assert.True(sizes.ContainsKey(new Resolution(4, 3)));
            Assert.True(new Resolution(640, 480) == new Resolution(640, 480));
            // From 300×200 the nearer candidate, 320×240, is chosen over 640×480.
            Assert.Equal(new Resolution(320, 240), new Resolution(300, 200).GetClosest(new Resolution(320, 240), new Resolution(640, 480)));

            var source = new VideoFormat(VideoType.Uncompressed, 25, new Resolution(320, 240), 0);
            // Supports holds only when the codec matches and any stated resolution equals the
            // source's; a format with no resolution imposes none.
            Assert.True(source.Supports(new VideoFormat(VideoType.Uncompressed)));
            Assert.False(source.Supports(new VideoFormat(VideoType.Uncompressed, 0, new Resolution(160, 120), 0)));
            Assert.False(source.Supports(new VideoFormat(VideoType.H264)));
        }
    }

    internal static class ArrayFill
    {
        /// <summary>
        /// Fills every element in place and returns the same array, so a call can be chained as new
        /// short[160].Fill(1000).
        /// </summary>
        public static short[] Fill(this short[] array, short value)
        {
            for (int i = 0; i < array.Length; i++) array[i] = value;
            return array;
        }

        public static byte[] ToByteArray(this short[] array)
        {
            return Ozeki.Common.Converters.ToByteArray(array);
        }
    }
}

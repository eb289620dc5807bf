/*
 * Checks how a media connector carries audio and video from senders to receivers, using test
 * subclasses that push frames through the protected send method and record what arrives. A frame
 * reaches a receiver unchanged when its format already fits, and is resampled, encoded, decoded or
 * resized per receiver when it does not. Frames from two senders to one receiver are mixed.
 * Delivery stops after Disconnect or Dispose, and one connector cannot undo another's pairs. The
 * older ElsaDex container, handlers and three format selectors are checked against the same
 * expectations. Pcm8, SendTone and the test classes are shared with MediaCoreTests.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;
using Ozeki.Media.Connector;
using Ozeki.Media.MediaHandlers;
using Ozeki.Media.Video;
using Xunit;

namespace VELVENIX.Tests
{
    public class ConnectorTests
    {
        /// <summary>
        /// Makes the protected SendMediaData callable, so a test can push a frame into the
        /// connector at a moment it chooses.
        /// </summary>
        internal class TestAudioSender : AudioSender
        {
            public void Send(AudioData data) { SendMediaData(data); }
        }

        internal class TestAudioReceiver : AudioReceiver
        {
            /// <summary>
            /// The list is locked in both OnDataReceived and All, so an add cannot change it while
            /// All is reading it.
            /// </summary>
            public readonly List<AudioData> Received = new List<AudioData>();
            /// <summary>
            /// With no formats, SetReceiveFormats is not called and the base class's default
            /// formats stand; a receiver built this way gets a matching frame as the same object,
            /// as VideoIsResizedAndEncodedPerReceiver shows for video.
            /// </summary>
            public TestAudioReceiver(params AudioFormat[] formats) { if (formats.Length > 0) SetReceiveFormats(formats); }
            protected override void OnDataReceived(object sender, AudioData data) { lock (Received) Received.Add(data); }
            /// <summary>
            /// Joins the payloads of every recorded frame in arrival order, so a tone split into
            /// frames can be measured as one buffer.
            /// </summary>
            public byte[] All() { lock (Received) return Received.SelectMany(d => d.Data).ToArray(); }
        }

        internal class TestVideoSender : VideoSender
        {
            public void Send(VideoData data) { SendMediaData(data); }
        }

        internal class TestVideoReceiver : VideoReceiver
        {
            public readonly List<VideoData> Received = new List<VideoData>();
            /// <summary>
            /// As with audio, zero formats leave the base defaults in place rather than clearing
            /// them.
            /// </summary>
            public TestVideoReceiver(params VideoFormat[] formats) { if (formats.Length > 0) SetReceiveFormats(formats); }
            /// <summary>
            /// Calling SetReceiveFormats with no arguments empties the accepted list, which the
            /// constructor never does; FormatSelectorPicksEachReceiversFormat shows such a receiver
            /// gets no entry from the selector.
            /// </summary>
            public void AcceptNothing() { SetReceiveFormats(); }
            protected override void OnDataReceived(object sender, VideoData data) { Received.Add(data); }
        }

        /// <summary>
        /// 8000 Hz mono 16-bit PCM; GetByteSize gives 320 bytes for it, which is 160 samples, or 20
        /// ms.
        /// </summary>
        internal static readonly AudioFormat Pcm8 = new AudioFormat(8000, 1, 16);

        /// <summary>
        /// Sends the tone in 20 ms frames of the format.
        /// </summary>
        internal static void SendTone(TestAudioSender sender, AudioFormat format, byte[] tone)
        {
            // Only whole frames are sent, and a trailing partial frame is dropped. The timestamp
            // is the frame index: with Pcm8, offset 640 gives 640 / 320 = 2.
            int frame = format.GetByteSize();
            for (int offset = 0; offset + frame <= tone.Length; offset += frame)
                sender.Send(new AudioData(format, CodecTests.Slice(tone, offset, frame), offset / frame));
        }

        [Fact]
        public void SameFormatPassesUnchangedUntilDisconnected()
        {
            // Same-format delivery hands over the very object, which Assert.Same checks. After
            // Disconnect the second send must not arrive, so the count stays at one.
            using (var connector = new MediaConnector())
            {
                var sender = new TestAudioSender();
                var receiver = new TestAudioReceiver(Pcm8);
                Assert.True(connector.Connect(sender, receiver));
                Assert.True(connector.IsConnected(sender, receiver));

                var frame = new AudioData(Pcm8, CodecTests.Tone(8000, 20), 1);
                sender.Send(frame);
                Assert.Same(frame, Assert.Single(receiver.Received));

                Assert.True(connector.Disconnect(sender, receiver));
                Assert.False(connector.IsConnected(sender, receiver));
                sender.Send(frame);
                Assert.Single(receiver.Received);
            }
        }

        [Fact]
        public void OtherPcmFormatIsConverted()
        {
            using (var connector = new MediaConnector())
            {
                var sender = new TestAudioSender();
                // The 16 kHz receiver forces a rate conversion, while sameFormat gets the 20
                // source frames as sent. At double the rate, 20 × 320 bytes become up to 12800
                // bytes, and the range allows up to 800 bytes fewer.
                var format16 = new AudioFormat(16000, 1, 16);
                var receiver = new TestAudioReceiver(format16);
                var sameFormat = new TestAudioReceiver(Pcm8);
                connector.Connect(sender, receiver);
                connector.Connect(sender, sameFormat);
                SendTone(sender, Pcm8, CodecTests.Tone(8000, 400));
                Assert.Equal(20, sameFormat.Received.Count);

                Assert.All(receiver.Received, d => Assert.Equal(format16, d.Format));
                byte[] pcm = receiver.All();
                Assert.InRange(pcm.Length, 12000, 12800);
                Assert.True(CodecTests.Measure(pcm, 16000).Item1 > 0.8);
            }
        }

        [Fact]
        public void CodecReceiversGetEncodedAndPcmReceiversDecoded()
        {
            using (var connector = new MediaConnector())
            {
                var sender = new TestAudioSender();
                // PCMU stores one byte per sample, so a 160-sample frame becomes 160 bytes. G.729
                // runs at 8 kbit/s, so 20 ms becomes 20 bytes. Each receiver gets one output per
                // input frame, 10 in all.
                var pcmu = new AudioFormat(8000, 1, 16, 20, AudioType.PCMU, 0);
                var g729 = new AudioFormat(8000, 1, 16, 20, AudioType.G729, 0);
                var pcmuReceiver = new TestAudioReceiver(pcmu);
                var g729Receiver = new TestAudioReceiver(g729);
                connector.Connect(sender, pcmuReceiver);
                connector.Connect(sender, g729Receiver);
                SendTone(sender, Pcm8, CodecTests.Tone(8000, 200));
                Assert.Equal(10, pcmuReceiver.Received.Count);
                Assert.All(pcmuReceiver.Received, d => Assert.Equal(160, d.Data.Length));
                Assert.Equal(10, g729Receiver.Received.Count);
                Assert.All(g729Receiver.Received, d => Assert.Equal(20, d.Data.Length));

                // Feeding the G.729 frames back to a PCM receiver makes the connector decode them.
                // Ten frames of 320 bytes give the 3200 bytes expected.
                var encodedSender = new TestAudioSender();
                var pcmReceiver = new TestAudioReceiver(Pcm8);
                connector.Connect(encodedSender, pcmReceiver);
                foreach (AudioData encoded in g729Receiver.Received)
                    encodedSender.Send(encoded);
                Assert.All(pcmReceiver.Received, d => Assert.Equal(AudioType.PCM, d.Format.AudioCodecType));
                byte[] pcm = pcmReceiver.All();
                Assert.Equal(3200, pcm.Length);
                Assert.True(CodecTests.Measure(pcm, 8000).Item1 > 0.8);
            }
        }

        [Fact]
        public void HandlerSkipsOnlyAReceiverItCannotServe()
        {
            // A receiver for telephone_event has no encoder behind it, yet AddReceiver still
            // accepts it; it just receives nothing while the PCMU and PCM receivers are served.
            // Adding the same receiver a second time returns false.
            var sender = new TestAudioSender();
            var noEncoder = new TestAudioReceiver(new AudioFormat(8000, 1, 16, 20, AudioType.telephone_event, 0));
            var pcmu = new TestAudioReceiver(new AudioFormat(8000, 1, 16, 20, AudioType.PCMU, 0));
            var pcm = new TestAudioReceiver(Pcm8);
            using (var handler = new AudioConnectionHandler(sender))
            {
                Assert.True(handler.AddReceiver(noEncoder));
                Assert.True(handler.AddReceiver(pcmu));
                Assert.True(handler.AddReceiver(pcm));
                Assert.False(handler.AddReceiver(pcmu));
                sender.Send(new AudioData(Pcm8, CodecTests.Tone(8000, 20), 0));
            }
            // The handler has been disposed, so this frame must reach no one: each served receiver
            // keeps exactly the one frame from inside the using block.
            sender.Send(new AudioData(Pcm8, CodecTests.Tone(8000, 20), 1));
            Assert.Empty(noEncoder.Received);
            Assert.Equal(160, Assert.Single(pcmu.Received).Data.Length);
            Assert.Single(pcm.Received);
        }

        [Fact]
        public void OlderContainerFeedsTheMixerOnceAndDisconnectsThroughIt()
        {
            // Instance is process-wide, so the connection made here stays until the Disconnect
            // below removes it.
            var container = ElsaDex.Connector.ConnectionContainer.Instance;
            var sender = new TestAudioSender();
            var receiver = new TestAudioReceiver(Pcm8);
            Assert.True(container.Connect(sender, receiver));
            var frame = new AudioData(Pcm8, CodecTests.Tone(8000, 20), 0);
            sender.Send(frame);
            Assert.Single(receiver.Received);

            Assert.True(container.Disconnect(sender, receiver));
            Assert.False(container.IsConnected(sender, receiver));
            sender.Send(frame);
            Assert.Single(receiver.Received);
        }

        [Fact]
        public void TwoSendersAreMixedAndOneCanLeave()
        {
            using (var connector = new MediaConnector())
            {
                var first = new TestAudioSender();
                var second = new TestAudioSender();
                var receiver = new TestAudioReceiver(Pcm8);
                Assert.True(connector.Connect(first, receiver));
                Assert.True(connector.Connect(second, receiver));

                // Each frame holds 160 samples of one constant value. The mixer must combine both
                // senders' frames with timestamp 0 into one output frame, sample by sample: 1000 +
                // 500 = 1500.
                byte[] thousand = new short[160].Fill(1000).ToByteArray();
                byte[] fiveHundred = new short[160].Fill(500).ToByteArray();
                first.Send(new AudioData(Pcm8, thousand, 0));
                second.Send(new AudioData(Pcm8, fiveHundred, 0));
                short[] mixed = Ozeki.Common.Converters.ToShortArray(Assert.Single(receiver.Received).Data);
                Assert.All(mixed, s => Assert.Equal(1500, s));

                // Once second leaves, first's frame passes through alone, byte for byte. A repeat
                // Disconnect of the same pair returns false.
                Assert.True(connector.Disconnect(second, receiver));
                Assert.False(connector.IsConnected(second, receiver));
                Assert.True(connector.IsConnected(first, receiver));
                first.Send(new AudioData(Pcm8, thousand, 1));
                Assert.Equal(thousand, receiver.Received.Last().Data);
                Assert.False(connector.Disconnect(second, receiver));
            }
        }

        [Fact]
        public void VideoIsResizedAndEncodedPerReceiver()
        {
            using (var connector = new MediaConnector())
            {
                var sender = new TestVideoSender();
                // small asks for uncompressed 160×120, native states no formats, and h264 asks
                // only for the codec; each gets its own version of the one 320×240 frame.
                var small = new TestVideoReceiver(new VideoFormat(VideoType.Uncompressed, 0, new Resolution(160, 120), 0));
                var native = new TestVideoReceiver();
                var h264 = new TestVideoReceiver(new VideoFormat(VideoType.H264));
                connector.Connect(sender, small);
                connector.Connect(sender, native);
                connector.Connect(sender, h264);

                VideoData frame = MediaCoreTests.Frame(320, 240, (x, y) => (byte)x);
                sender.Send(frame);

                Assert.Same(frame, Assert.Single(native.Received));
                VideoData resized = Assert.Single(small.Received);
                Assert.Equal(new Resolution(160, 120), resized.Format.Resolution);
                // Resized frames keep 3 bytes per pixel: 160 × 120 × 3 = 57600.
                Assert.Equal(160 * 120 * 3, resized.Data.Length);
                Assert.All(h264.Received, d => Assert.Equal(VideoType.H264, d.Format.CodecType));
                // The low five bits of an H.264 NAL header give the unit type: 7 is a sequence
                // parameter set and 5 an IDR slice. So the first encoded output must include a
                // stream header and a key frame, each starting its packet.
                Assert.Contains(h264.Received, d => (d.Data[0] & 31) == 7);
                Assert.Contains(h264.Received, d => (d.Data[0] & 31) == 5);
            }
        }

        [Fact]
        public void FormatSelectorPicksEachReceiversFormat()
        {
            // The source is uncompressed 320×240 at 25 fps. native accepts it as it is, so its
            // entry is null, meaning no conversion. small gets only a new size. h263 has no
            // uncompressed option, so it gets H264, its second choice, at the source resolution.
            var native = new TestVideoReceiver(new VideoFormat(VideoType.H264), new VideoFormat(VideoType.Uncompressed));
            var small = new TestVideoReceiver(new VideoFormat(VideoType.Uncompressed, 0, new Resolution(160, 120), 0));
            var h263 = new TestVideoReceiver(new VideoFormat(VideoType.H263), new VideoFormat(VideoType.H264));
            var none = new TestVideoReceiver();
            none.AcceptNothing();
            var selector = new VideoFormatSelector(new IVideoReceiver[] { native, small, h263, none });

            Dictionary<IVideoReceiver, VideoFormat> formats = selector.GetReceiverFormats("test", new VideoFormat(VideoType.Uncompressed, 25, new Resolution(320, 240), 0));
            Assert.Null(formats[native]);
            Assert.Equal(new Resolution(160, 120), formats[small].Resolution);
            Assert.Equal(VideoType.H264, formats[h263].CodecType);
            Assert.Equal(new Resolution(320, 240), formats[h263].Resolution);
            Assert.False(formats.ContainsKey(none));

            // Of one size, the frame rate nearest the source's comes first.
            var rates = new TestVideoReceiver(new VideoFormat(VideoType.H263, 10, new Resolution(352, 288), 0), new VideoFormat(VideoType.H263, 25, new Resolution(352, 288), 0));
            VideoFormat cif = new VideoFormat(VideoType.Uncompressed, 25, new Resolution(352, 288), 0);
            // The current selector, the Ozeki.Connector copy and the ElsaDex copy must all choose
            // 25 over 10 for a 25 fps source; the ElsaDex copy's GetReceiverFormats takes no name
            // argument.
            Assert.Equal(25, new VideoFormatSelector(new IVideoReceiver[] { rates }).GetReceiverFormats("test", cif)[rates].MaxFramerate);
            Assert.Equal(25, new Ozeki.Connector.VideoFormatSelector(new IVideoReceiver[] { rates }).GetReceiverFormats("test", cif)[rates].MaxFramerate);
            Assert.Equal(25, new ElsaDex.Connector.VideoFormatSelector(new IVideoReceiver[] { rates }).GetReceiverFormats(cif)[rates].MaxFramerate);
        }

        [Fact]
        public void EachConnectorUndoesOnlyItsOwnPairs()
        {
            var sender = new TestAudioSender();
            var mine = new TestAudioReceiver(Pcm8);
            var theirs = new TestAudioReceiver(Pcm8);
            var videoSender = new TestVideoSender();
            var videoReceiver = new TestVideoReceiver();
            using (var other = new MediaConnector())
            {
                // This connector sits outside the using block because the test disposes it partway
                // through and then checks that other still works.
                var connector = new MediaConnector();
                Assert.True(connector.Connect(sender, mine));
                Assert.True(other.Connect(sender, theirs));
                Assert.True(other.Connect(videoSender, videoReceiver));
                // A pair already held by other cannot be connected again through this connector,
                // for audio or for video.
                Assert.False(connector.Connect(sender, theirs));
                Assert.False(connector.Connect(videoSender, videoReceiver));
                // other cannot disconnect a pair this connector made, but IsConnected through
                // other still reports it, so IsConnected sees pairs across connectors while
                // Disconnect undoes only its own.
                Assert.False(other.Disconnect(sender, mine));
                Assert.True(other.IsConnected(sender, mine));
                // Disposing removes only this connector's pairs: mine stops receiving, while
                // theirs and the video pair keep working.
                connector.Dispose();

                Assert.False(other.IsConnected(sender, mine));
                Assert.True(other.IsConnected(sender, theirs));
                sender.Send(new AudioData(Pcm8, new byte[320], 0));
                Assert.Empty(mine.Received);
                Assert.Single(theirs.Received);
                videoSender.Send(MediaCoreTests.Frame(16, 16, (x, y) => 0));
                Assert.Single(videoReceiver.Received);
            }
        }

        [Fact]
        public void LateVideoReceiverGetsItsOwnSizeAndAFailedConversionSkipsOnlyItsReceiver()
        {
            using (var connector = new MediaConnector())
            {
                var sender = new TestVideoSender();
                var mpeg4 = new TestVideoReceiver(new VideoFormat(VideoType.MPEG4));
                // An MPEG-4 receiver whose conversion fails must receive nothing, but must not
                // block delivery to the receiver added later.
                connector.Connect(sender, mpeg4);
                sender.Send(MediaCoreTests.Frame(320, 240, (x, y) => (byte)x));

                // A receiver added after frames have already flowed still gets its own 160×120
                // size.
                var small = new TestVideoReceiver(new VideoFormat(VideoType.Uncompressed, 0, new Resolution(160, 120), 0));
                connector.Connect(sender, small);
                sender.Send(MediaCoreTests.Frame(320, 240, (x, y) => (byte)y));
                Assert.Empty(mpeg4.Received);
                Assert.Equal(new Resolution(160, 120), Assert.Single(small.Received).Format.Resolution);
            }

            // The older handler copy does the same.
            var olderSender = new TestVideoSender();
            var olderMpeg4 = new TestVideoReceiver(new VideoFormat(VideoType.MPEG4));
            var olderSmall = new TestVideoReceiver(new VideoFormat(VideoType.Uncompressed, 0, new Resolution(160, 120), 0));
            // The older VideoConnectionHandler goes through the same steps, and the results are
            // checked after it is disposed.
            using (var handler = new ElsaDex.Connector.VideoConnectionHandler(olderSender))
            {
                handler.AddReceiver(olderMpeg4);
                olderSender.Send(MediaCoreTests.Frame(320, 240, (x, y) => (byte)x));
                handler.AddReceiver(olderSmall);
                olderSender.Send(MediaCoreTests.Frame(320, 240, (x, y) => (byte)y));
            }
            Assert.Empty(olderMpeg4.Received);
            Assert.Equal(new Resolution(160, 120), Assert.Single(olderSmall.Received).Format.Resolution);
        }
    }
}

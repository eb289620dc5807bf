/*
 * Pushes PCM and encoded audio through MediaConnector links into receivers of other rates and
 * formats, then judges the result by byte count and by the 1 kHz share that CodecTests.Measure
 * reports. Tones come from CodecTests.Tone and are cut with CodecTests.Slice, while the test
 * senders and receivers, SendTone and Pcm8 come from ConnectorTests. The last two tests cover
 * packet sizes, the StereoMixer's timer, and edge cases of G.711 and Speex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ozeki.Media;
using Ozeki.Media.Codec;
using Ozeki.Media.Codec.G722;
using Ozeki.Media.Codec.Speex;
using Ozeki.Media.MediaHandlers;
using Xunit;
using static VELVENIX.Tests.ConnectorTests;

namespace VELVENIX.Tests
{
    public class AudioConversionTests
    {
        /// <summary>
        /// Checks that one second of the receiver's PCM came out, in its format, as a 1 kHz tone.
        /// </summary>
        private static void AssertOneSecondOfTone(TestAudioReceiver receiver, AudioFormat format)
        {
            Assert.All(receiver.Received, d => Assert.Equal(format, d.Format));
            byte[] pcm = receiver.All();
            // One second of 16-bit mono is two bytes per sample, so a 16 kHz format must total
            // exactly 32000 bytes; a missing or extra packet changes the count.
            Assert.Equal(format.SampleRate * 2, pcm.Length);
            // More than 80 % of the second half's power must lie at 1 kHz; a silent result gives
            // NaN, which fails the check.
            Assert.True(CodecTests.Measure(pcm, format.SampleRate).Item1 > 0.8);
        }

        [Fact]
        public void LowerRateReceiverGetsTheTone()
        {
            using (var connector = new MediaConnector())
            {
                var sender = new TestAudioSender();
                var format = new AudioFormat(16000, 1, 16);
                var receiver = new TestAudioReceiver(format);
                Assert.True(connector.Connect(sender, receiver));
                // The 48000 samples sent at 48 kHz should reach the receiver as 16000 samples,
                // which is the 32000 bytes the check expects.
                SendTone(sender, new AudioFormat(48000, 1, 16), CodecTests.Tone(48000, 1000));
                AssertOneSecondOfTone(receiver, format);
            }
        }

        [Fact]
        public void PacketLongerThanTheConverterTakesIsConvertedToItsEnd()
        {
            using (var connector = new MediaConnector())
            {
                var sender = new TestAudioSender();
                var format16 = new AudioFormat(16000, 1, 16);
                var receiver = new TestAudioReceiver(format16);
                connector.Connect(sender, receiver);
                // One packet of 1.5 s is 12000 samples at 8 kHz, which at 16 kHz must become 24000
                // samples, or 48000 bytes.
                sender.Send(new AudioData(Pcm8, CodecTests.Tone(8000, 1500), 0));
                byte[] pcm = receiver.All();
                Assert.Equal(48000, pcm.Length);
                // Bytes 40000 to 48000 are the last 250 ms, and Measure looks at the final 125 ms
                // of that. The tone's RMS is about 5657, so an RMS above 4000 shows the end of the
                // long packet was converted and not cut off or left silent.
                Assert.True(CodecTests.Measure(CodecTests.Slice(pcm, 40000, 8000), 16000).Item2 > 4000);
            }
        }

        [Fact]
        public void G722IsDecodedForAnEightKilohertzReceiver()
        {
            var g722 = new AudioFormat(16000, 1, 16, 20, AudioType.G722, 0);
            byte[] encoded;
            using (var codec = new CodecG722(0))
                encoded = codec.Encode(CodecTests.Tone(16000, 1000));
            using (var connector = new MediaConnector())
            {
                var sender = new TestAudioSender();
                var receiver = new TestAudioReceiver(Pcm8);
                connector.Connect(sender, receiver);
                // Each 160-byte slice is 20 ms of G.722, as the codec theory's G722 row shows, so
                // 50 slices carry the whole second encoded from 32000 bytes of PCM.
                for (int i = 0; i < 50; i++)
                    sender.Send(new AudioData(g722, CodecTests.Slice(encoded, i * 160, 160), i));
                AssertOneSecondOfTone(receiver, Pcm8);
            }
        }

        [Fact]
        public void MixOfSixteenAndEightKilohertzReachesAnEightKilohertzReceiver()
        {
            using (var connector = new MediaConnector())
            {
                var wide = new TestAudioSender();
                var narrow = new TestAudioSender();
                var receiver = new TestAudioReceiver(Pcm8);
                connector.Connect(wide, receiver);
                connector.Connect(narrow, receiver);
                var format16 = new AudioFormat(16000, 1, 16);
                byte[] wideTone = CodecTests.Tone(16000, 1000), narrowTone = CodecTests.Tone(8000, 1000);
                // Both senders send 20 ms per turn: 640 bytes are 320 samples at 16 kHz, and 320
                // bytes are 160 samples at 8 kHz. After mixing, the receiver must still end with
                // exactly one second.
                for (int i = 0; i < 50; i++)
                {
                    wide.Send(new AudioData(format16, CodecTests.Slice(wideTone, i * 640, 640), i));
                    narrow.Send(new AudioData(Pcm8, CodecTests.Slice(narrowTone, i * 320, 320), i));
                }
                AssertOneSecondOfTone(receiver, Pcm8);
            }
        }

        [Fact]
        public void ForwarderHandsSixteenKilohertzOn()
        {
            using (var connector = new MediaConnector())
            {
                var sender = new TestAudioSender();
                var forwarder = new AudioForwarder();
                var format16 = new AudioFormat(16000, 1, 16);
                var receiver = new TestAudioReceiver(format16);
                Assert.True(connector.Connect(sender, forwarder));
                // Both links are asserted, so the whole chain from sender through forwarder to
                // receiver must be accepted.
                Assert.True(connector.Connect(forwarder, receiver));
                SendTone(sender, format16, CodecTests.Tone(16000, 1000));
                AssertOneSecondOfTone(receiver, format16);
            }
        }

        [Fact]
        public void ReceiverWithoutFormatsIsRefusedQuietly()
        {
            using (var connector = new MediaConnector())
            {
                var receiver = new TestAudioReceiver();
                // The test passes as long as Connect does not throw; its result is not checked.
                connector.Connect(new TestAudioSender(), receiver);
            }
        }

        [Fact]
        public void PacketSizesAndStereoMixerTiming()
        {
            // 882 bytes are 441 samples, which is 20 ms at 22050 Hz; 3528 bytes are 882 stereo
            // frames of four bytes, which is also 20 ms.
            Assert.Equal(882, new AudioFormat(22050, 1, 16).GetByteSize());
            Assert.Equal(3528, new AudioFormat(44100, 2, 16).GetByteSize());

            // A 40 ms packet time gives about 25 packets in the one second slept; the range of 20
            // to 30 allows for timer drift.
            var mixer = new StereoMixer(new AudioFormat(8000, 1, 16, 40, AudioType.PCM, 0));
            int packets = 0;
            // Interlocked keeps the count right even if the event is raised on another thread.
            mixer.MediaDataSent += (s, d) => Interlocked.Increment(ref packets);
            Thread.Sleep(1000);
            mixer.Dispose();
            Assert.InRange(packets, 20, 30);
        }

        [Fact]
        public void G711CodesFullScaleNegativeAndSpeexDisposesTwice()
        {
            // Read little-endian, these bytes are 0x8000, the most negative 16-bit sample, -32768.
            byte[] fullScale = { 0x00, 0x80 };
            // The A-law round trip lands on that law's largest negative level, -32256.
            using (var alaw = new CodecG711ALaw())
                Assert.Equal(-32256, BitConverter.ToInt16(alaw.Decode(alaw.Encode(fullScale)), 0));
            // For μ-law the largest negative level is -32124.
            using (var ulaw = new CodecG711uLaw())
                Assert.Equal(-32124, BitConverter.ToInt16(ulaw.Decode(ulaw.Encode(fullScale)), 0));
            var speex = new CodecSpeex(8000);
            speex.Dispose();
            // A second Dispose must not throw.
            speex.Dispose();
        }
    }
}

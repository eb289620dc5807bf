/*
 * Tone, Measure and Slice make, judge and cut 16-bit PCM, and the audio conversion tests share
 * them. Create maps a name from the theory data to a codec, and the theory round-trips 24 frames
 * of a 1 kHz tone through it, comparing length, 1 kHz share and level. The facts cover L16 byte
 * order, iLBC mode following, whole-packet G.726, frame gathering in AudioCodeWrapper, the rate
 * labels that factory decoders give, and codec factory descriptions.
 */
using System;
using Ozeki.Media;
using Ozeki.Media.Audio;
using Ozeki.Media.Codec;
using Ozeki.Media.Codec.G722;
using Ozeki.Media.Codec.G723;
using Ozeki.Media.Codec.G726;
using Ozeki.Media.Codec.G728;
using Ozeki.Media.Codec.G729;
using Ozeki.Media.Codec.GSM;
using Ozeki.Media.Codec.iLBC;
using Ozeki.Media.Codec.L16;
using Ozeki.Media.Codec.Speex;
using Ozeki.Media.Converters;
using Xunit;

namespace VELVENIX.Tests
{
    public class CodecTests
    {
        internal static byte[] Tone(int sampleRate, int milliseconds, double frequency = 1000, double amplitude = 8000)
        {
            // The product is taken before dividing, so no whole millisecond is lost; for example,
            // 8000 Hz for 20 ms gives 160 samples.
            var samples = new short[sampleRate * milliseconds / 1000];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (short)(amplitude * Math.Sin(2 * Math.PI * frequency * i / sampleRate));
            return Ozeki.Common.Converters.ToByteArray(samples);
        }

        /// <summary>
        /// The share of the signal's power at the frequency, and the signal's RMS level, over the
        /// second half of the PCM.
        /// </summary>
        internal static Tuple<double, double> Measure(byte[] pcm, int sampleRate, double frequency = 1000)
        {
            short[] samples = Ozeki.Common.Converters.ToShortArray(pcm);
            // Only the second half is measured, which leaves out any start-up transient; with an
            // odd count, the extra sample goes to that half.
            int start = samples.Length / 2, n = samples.Length - start;
            double re = 0, im = 0, power = 0;
            for (int i = 0; i < n; i++)
            {
                double s = samples[start + i];
                // re and im together form one bin of a discrete Fourier transform at the
                // frequency, with phase counted from start.
                re += s * Math.Cos(2 * Math.PI * frequency * i / sampleRate);
                im += s * Math.Sin(2 * Math.PI * frequency * i / sampleRate);
                power += s * s;
            }
            // For a pure sine of amplitude A over whole cycles, the bin's magnitude is A·n/2, so
            // tone is A²·n/2, the same as power, and the share is 1. A tone of amplitude 8000 has
            // an RMS of about 5657. Silence makes power 0, so the share is NaN.
            double tone = 2 * (re * re + im * im) / n;
            return Tuple.Create(tone / power, Math.Sqrt(power / n));
        }

        private static ICodec Create(string name)
        {
            switch (name)
            {
                case "PCMA": return new CodecG711ALaw();
                case "PCMU": return new CodecG711uLaw();
                case "G722": return new CodecG722(0);
                case "G723": return new CodecG723(6300);
                case "G726-16": return new Ozeki.Media.Codec.G726.CodecG726(16000);
                case "G726-24": return new Ozeki.Media.Codec.G726.CodecG726(24000);
                case "G726-32": return new Ozeki.Media.Codec.G726.CodecG726(32000);
                case "G726-40": return new Ozeki.Media.Codec.G726.CodecG726(40000);
                case "G728": return new CodecG728();
                case "G729": return new CodecG729();
                case "GSM": return new CodecGSM();
                case "iLBC-20": return new CodeciLBC(20);
                case "iLBC-30": return new CodeciLBC(30);
                case "L16": return new CodecL16(8000, 1);
                case "Speex-8": return new CodecSpeex(8000);
                // Any other name, Speex-16 included, gets a 16 kHz Speex codec.
                default: return new CodecSpeex(16000);
            }
        }

        [Theory]
        [InlineData("PCMA", 8000, 320, 160, true)]
        [InlineData("PCMU", 8000, 320, 160, true)]
        [InlineData("G722", 16000, 640, 160, true)]
        [InlineData("G723", 8000, 480, 24, true)]
        [InlineData("G726-16", 8000, 160, 20, true)]
        [InlineData("G726-24", 8000, 160, 30, true)]
        [InlineData("G726-32", 8000, 160, 40, true)]
        [InlineData("G726-40", 8000, 160, 50, true)]
        [InlineData("G728", 8000, 160, 20, false)]
        [InlineData("G729", 8000, 160, 10, true)]
        [InlineData("GSM", 8000, 320, 33, true)]
        [InlineData("iLBC-20", 8000, 320, 38, false)]
        [InlineData("iLBC-30", 8000, 480, 50, false)]
        [InlineData("L16", 8000, 320, 320, true)]
        [InlineData("Speex-8", 8000, 320, 0, true)]
        [InlineData("Speex-16", 16000, 640, 0, true)]
        public void CodecEncodesFramesAndDecodesBack(string name, int sampleRate, int frameBytes, int encodedFrameBytes, bool real)
        {
            using (ICodec codec = Create(name))
            {
                const int frames = 24;
                // The length in ms follows from the frame size. For PCMA, 320 bytes are 160
                // samples, times 24 gives 3840 samples, which is 480 ms at 8 kHz; G723's 480-byte
                // frames give 720 ms.
                byte[] pcm = Tone(sampleRate, frameBytes / 2 * frames * 1000 / sampleRate);
                byte[] encoded = codec.Encode(pcm);
                // An encoded size of 0, used by both Speex rows, skips the length check.
                if (encodedFrameBytes > 0)
                    Assert.Equal(frames * encodedFrameBytes, encoded.Length);
                byte[] decoded = codec.Decode(encoded);
                Assert.Equal(pcm.Length, decoded.Length);
                // Rows marked false (G728 and both iLBC) are checked for length only.
                if (!real)
                    return;
                Tuple<double, double> input = Measure(pcm, sampleRate), output = Measure(decoded, sampleRate);
                Assert.True(output.Item1 > 0.8, "1 kHz share " + output.Item1);
                // The decoded RMS must stay within 0.6 to 1.5 times the input's RMS.
                Assert.InRange(output.Item2 / input.Item2, 0.6, 1.5);
            }
        }

        [Fact]
        public void L16IsNetworkOrder()
        {
            // The sample 0x1234, stored low byte first, must come out high byte first.
            Assert.Equal(new byte[] { 0x12, 0x34 }, new CodecL16(8000, 1).Encode(new byte[] { 0x34, 0x12 }));
        }

        [Fact]
        public void ILBCDecoderFollowsTheModeOfItsFrames()
        {
            using (var thirty = new CodeciLBC(30))
            using (var twenty = new CodeciLBC(20))
            {
                byte[] frame30 = thirty.Encode(Tone(8000, 30));
                // A 20 ms decoder given a 30 ms frame returns 240 samples and reports mode=30. The
                // next 20 ms frame then decodes to 320 bytes, so the decoder follows the size of
                // each frame.
                Assert.Equal(480, twenty.Decode(frame30).Length);
                Assert.Equal("mode=30", twenty.GetFmtp());
                Assert.Equal(320, twenty.Decode(new CodeciLBC(20).Encode(Tone(8000, 20))).Length);
            }
        }

        [Fact]
        public void VelvenixG726CodesWholePackets()
        {
            using (var codec = new VELVENIX.CodecG726(32000))
            {
                byte[] packet = Tone(8000, 20);
                byte[] encoded = codec.Encode(packet);
                // 20 ms at 32 kbit/s is 640 bits, or 80 bytes. 100 bytes are not a whole 320-byte
                // packet, so Encode gives null.
                Assert.Equal(80, encoded.Length);
                Assert.Equal(320, codec.Decode(encoded).Length);
                Assert.Null(codec.Encode(new byte[100]));
            }
            // 8000 is refused as a G.726 bitrate.
            Assert.ThrowsAny<Exception>(() => new VELVENIX.CodecG726(8000));
            byte[] data = { 0, 127, 128, 200 };
            // The top bit of each byte is flipped, so 200 becomes 72 and 127 becomes 255, and
            // applying the conversion twice gives the input back.
            Assert.Equal(new byte[] { 128, 255, 0, 72 }, VELVENIX.CodecG726.ConvertSignedUnsigned(data));
            Assert.Equal(data, VELVENIX.CodecG726.ConvertSignedUnsigned(VELVENIX.CodecG726.ConvertSignedUnsigned(data)));
        }

        [Fact]
        public void AudioCodeWrapperEncodesWholeFramesAndDecodes()
        {
            var format = new AudioFormat(8000, 1, 16, 20, AudioType.PCMU, 0);
            using (var wrapper = new AudioCodeWrapper(new CodecG711uLaw(), format))
            {
                byte[] tone = Tone(8000, 30);
                var pcmFormat = new AudioFormat(8000, 1, 16);
                // 200 bytes are less than one 20 ms frame of 320 bytes, so nothing comes out yet.
                Assert.Null(wrapper.Encode(new AudioData(pcmFormat, Slice(tone, 0, 200), 0)));
                // With 280 more bytes, 480 are on hand, and one 320-byte frame is encoded to 160
                // μ-law bytes.
                AudioData encoded = wrapper.Encode(new AudioData(pcmFormat, Slice(tone, 200, 280), 1));
                Assert.Equal(160, encoded.Data.Length);
                // Data already labelled with the target format is not encoded again, so Encode
                // gives null.
                Assert.Null(wrapper.Encode(new AudioData(format, encoded.Data, 2)));

                AudioData decoded = wrapper.Decode(encoded);
                Assert.Equal(320, decoded.Data.Length);
                Assert.True(Measure(decoded.Data, 8000).Item1 > 0.8);
            }
        }

        [Theory]
        [InlineData(AudioType.G726_32, 8000, 40)]
        [InlineData(AudioType.G722, 16000, 160)]
        [InlineData(AudioType.GSM, 8000, 33)]
        public void FactoryDecodersLabelPcmWithTheCodecsRate(AudioType type, int sampleRate, int encodedBytes)
        {
            // Both factories get an 8 kHz format, yet the decoded PCM must carry the codec's own
            // rate, 16 kHz for G.722. encodedBytes is one 20 ms frame of zeros for each codec.
            foreach (IAudioDecoder decoder in new[] { CodecFactory.CreateAudioDecoder(new AudioFormat(8000, 1, 16, 20, type, 0)), ElsaDex.Converters.CodecFactory.CreateAudioDecoder(new AudioFormat(8000, 1, 16, 20, type, 0)) })
                using (decoder)
                {
                    AudioData decoded = decoder.Decode(new AudioData(new AudioFormat(type), new byte[encodedBytes], 0));
                    Assert.Equal(sampleRate, decoded.Format.SampleRate);
                    Assert.Equal(AudioType.PCM, decoded.Format.AudioCodecType);
                }
        }

        /// <summary>
        /// Copies count bytes starting at offset; a range past the array's end makes BlockCopy
        /// throw.
        /// </summary>
        internal static byte[] Slice(byte[] data, int offset, int count)
        {
            var result = new byte[count];
            Buffer.BlockCopy(data, offset, result, 0, count);
            return result;
        }

        [Fact]
        public void FactoriesCreateCodecAndDescription()
        {
            Assert.IsType<CodecG729>(new CodecFactoryG729().CreateCodec());
            Assert.Equal("G729", new CodecFactoryG729().CreateDescription().Name);
            Assert.IsType<CodecGSM>(new CodecFactoryGSM().CreateCodec());
            // 3 is GSM's static RTP payload type.
            Assert.Equal(3, new CodecFactoryGSM().CreateDescription().CodecPayloadType);
            var ilbc = new CodecFactoryiLBC(20);
            // The iLBC factory takes the packet time from the fmtp mode, and mode=25 gives no
            // codec at all.
            Assert.Equal(30, ((CodeciLBC)ilbc.CreateCodec("mode=30")).PacketizationTime);
            Assert.Equal(20, ((CodeciLBC)ilbc.CreateCodec("mode=20")).PacketizationTime);
            Assert.Null(ilbc.CreateCodec("mode=25"));
            Assert.Equal(98, ilbc.CreateDescription().CodecPayloadType);
            var l16 = new CodecFactoryL16(16000, 2);
            // The channel count and rate given to the L16 factory must reach both the codec and
            // the description.
            Assert.Equal(2, l16.CreateCodec().Channels);
            Assert.Equal(16000, l16.CreateDescription().SampleRate);
        }
    }
}

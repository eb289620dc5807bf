/*
 * Pairs an H264Encoder with an H264Decoder behind the codec interface, forwarding encode, decode
 * and configuration calls to them at a 90000 clock rate. The fmtp defaults to
 * "packetization-mode=1" when none is given. The byte-array Encode returns null until
 * SetEncoderConfig has initialized the encoder. Both parts are released once, from Dispose or the
 * finalizer, through an atomic flag.
 */
using System;
using System.Threading;
using Ozeki.Media.Codec.H264;
using Ozeki.Media.Video;

namespace Ozeki.Media.Codec.H264
{
    public class CodecH264 : ICodec, IVideoCodecConfigurable
    {
        private H264Decoder decoder;
        private H264Encoder encoder;
        private string fmtp;
        /// <summary>
        /// Becomes 1 on the first CleanUp, so later calls see 1 and return without disposing a
        /// second time.
        /// </summary>
        private int cleanedUp = 0;

        public CodecH264(string fmtp = null) {
            if (fmtp == null) {
                this.fmtp = "packetization-mode=1";
            } else {
                this.fmtp = fmtp;
            }

            decoder = new H264Decoder();
            encoder = new H264Encoder();
        }

        ~CodecH264() {
            CleanUp();
        }

        /// <summary> 
        /// Encodes the specified image. 
        /// </summary> 
        /// <param name="data">The encoded image.</param>
        public byte[] Encode(byte[] data) {
            return encoder.Encode(data);
        }

        /// <summary> 
        /// Decodes the specified image. 
        /// </summary> 
        /// <param name="data">The encoded image.</param>
        public byte[] Decode(byte[] data) {
            return decoder.Decode(data);
        }

        public int Bitrate {
            get { return 16; }
        }

        public string Description {
            get { return "H.264"; }
        }

        public int SampleRate {
            get { return 90000; }
        }

        public CodecPayloadType PayloadType {
            get { return CodecPayloadType.H264; }
        }

        public MediaType MediaType {
            get { return MediaType.Video; }
        }

        public string EncodingName {
            get { return "H264"; }
        }

        public int Channels {
            get { return 1; }
        }

        public int PacketizationTime {
            get { return 20; }
        }

        public string GetFmtp() {
            return fmtp;
        }

        public void Dispose() {
            CleanUp();
            GC.SuppressFinalize(this);
        }

        private void CleanUp() {
            // Dispose and the finalizer can both reach this point; the exchange lets only the
            // first of them release the encoder and decoder.
            if (Interlocked.Exchange(ref cleanedUp, 1) != 0)
                return;
            decoder.Dispose();
            encoder.Dispose();
        }

        public bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel) {
            // The bitrate is pixels per frame times bits per pixel times frames per second,
            // truncated to an int: 640x480 at 0.1 bits per pixel and 30 fps gives 307200 x 0.1 x
            // 30 = 921600 bps. The encoder keeps its current profile and level.
            return encoder.Init(width, height, frameRate, (int) (width * height * bitsPerPixel * frameRate));
        }

        public VideoCodecConfig GetEncoderConfig() {
            return new VideoCodecConfig(encoder.CurrentWidth, encoder.CurrentHeight, encoder.FrameRate);
        }

        public void SetDecoderConfig(int width, int height, double frameRate) {
        }

        public VideoCodecConfig GetDecoderConfig() {
            return new VideoCodecConfig(decoder.CurrentWidth, decoder.CurrentHeight, decoder.CurrentFramerate);
        }
    }
}

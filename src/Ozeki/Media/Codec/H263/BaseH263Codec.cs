/*
 * Shared base for the H.263 video codecs, pairing one H263Encoder with one H263Decoder and
 * forwarding encode, decode and encoder configuration calls to them. Subclasses supply only the
 * description, payload type and encoding name, and CodecH263 also overrides Encode to prefix a
 * mode byte. The clock rate is 90000, and the fmtp defaults to "QCIF=1;CIF=1" when none is given.
 * Disposal runs at most once, guarded by an atomic flag.
 */
using System;
using System.Threading;
using Ozeki.Common.Exceptions;
using Ozeki.IPPWrapper;
using Ozeki.Media.Video;

namespace Ozeki.Media.Codec.H263
{
	public abstract class BaseH263Codec : ICodec, IVideoCodecConfigurable
    {
        private H263Decoder decoder;
        private H263Encoder encoder;
        private string fmtp;
        /// <summary>
        /// Stays 0 while the codec is live and is set to 1 by the first Dispose call through
        /// Interlocked.Exchange.
        /// </summary>
        private int disposed;

        protected BaseH263Codec(VideoType videoType, string fmtp = null) {
            if (fmtp == null) {
                this.fmtp = "QCIF=1;CIF=1";
            }
            else {
                this.fmtp = fmtp;
            }

            decoder = new H263Decoder();
            encoder = new H263Encoder(videoType);
        }

        ~BaseH263Codec() {
            Dispose(false);
        }

        public int Bitrate {
            get { return 16; }
        }
        /// <summary> 
        /// Encodes the specified image. 
        /// </summary> 
        /// <param name="data">The encoded image.</param>
        public virtual byte[] Encode(byte[] data) {
            return encoder.Encode(data);
        }

        /// <summary> 
        /// Decodes the specified image. 
        /// </summary> 
        /// <param name="data">The encoded image.</param>
        public byte[] Decode(byte[] data) {
            return decoder.Decode(data);
        }

        public abstract string Description { get; }

        public int SampleRate {
            get { return 90000; }
        }

        public abstract CodecPayloadType PayloadType { get; }

        public MediaType MediaType {
            get { return MediaType.Video; }
        }

        public abstract string EncodingName { get; }

        public int Channels {
            get { return 1; }
        }

        public int PacketizationTime {
            get { return 20; }
        }

        public string GetFmtp() {
            return fmtp;
        }

        /// <summary>
        /// The bits-per-pixel figure is passed to the H.263 encoder as is, unlike the H.264 codec,
        /// which first turns it into a bitrate.
        /// </summary>
        public virtual bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel) {
            return encoder.Init(width, height, frameRate, bitsPerPixel);
        }

        public VideoCodecConfig GetEncoderConfig() {
            return new VideoCodecConfig(encoder.CurrentWidth, encoder.CurrentHeight, encoder.FrameRate);
        }

        public void SetDecoderConfig(int width, int height, double frameRate) {
        }

        /// <summary>
        /// The frame rate is reported as a fixed 30; only the width and height come from the
        /// decoder.
        /// </summary>
        public VideoCodecConfig GetDecoderConfig() {
            return new VideoCodecConfig(decoder.CurrentWidth, decoder.CurrentHeight, 30);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls return at once, including a finalizer that runs after Dispose. The
        /// encoder and decoder are disposed only on the explicit Dispose path, because managed
        /// objects may already be finalized when the finalizer runs.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;

            if(disposing) {
                encoder.Dispose();
                decoder.Dispose();
            }
        }
    }
}

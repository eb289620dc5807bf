/*
 * Wraps a native H.263 encoder handle whose frame size, frame rate and bits per pixel are fixed by
 * Init; changing any of them releases the handle and creates a fresh one. Encode(byte[]) feeds one
 * raw frame under the same lock and returns the compressed bytes, or null while no size is set.
 * The VideoData overload calls Init whenever the incoming frame's size differs from the current
 * one, then encodes and labels the result with the codec type chosen at construction. CleanUp,
 * reached from Dispose or the finalizer, releases the handle once and zeroes the size, which stops
 * further encoding.
 */
namespace Ozeki.Media.Codec.H263
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Ozeki.IPPWrapper;
    using Ozeki.Media.Video;

    public class H263Encoder : IVideoEncoder, IDisposable
    {
        public H263Encoder()
            : this(VideoType.H263)
        {
        }

        /// <param name="videoType">H263 or H263_plus, the codec type of the encoded frames.</param>
        public H263Encoder(VideoType videoType)
        {
            this.videoType = videoType;
            this.instance = NativeAPI.CreateH263Encoder();
            this.sync = new object();
        }

        /// <summary>
        /// Encodes an uncompressed frame; the encoder follows the frame's size, at medium quality
        /// unless Init set another.
        /// </summary>
        public VideoData Encode(VideoData data)
        {
            if (data.Format.CodecType != VideoType.Uncompressed)
                return null;

            // A format with no positive frame rate is encoded at 30 frames per second.
            double frameRate = data.Format.MaxFramerate > 0 ? data.Format.MaxFramerate : 30;
            // Before the first Init the medium-quality value is used; afterwards the current
            // setting is kept, so a size change does not alter quality.
            double bitsPerPixel = this.isInitialized ? BitsPerPixel : VideoQualityConverter.ConvertToBitsPerPixel(VideoQuality.Medium);
            // Only a size change or an uninitialised encoder triggers Init; a new frame rate alone
            // does not. Example: a first 640x480 frame with rate 0 calls Init(640, 480, 30,
            // medium), and a later 320x240 frame at 15 calls Init(320, 240, 15, current bits per
            // pixel), which recreates the handle. If Init fails the size is 0 and the Encode below
            // returns null.
            if (data.Format.Width != CurrentWidth || data.Format.Height != CurrentHeight || !this.isInitialized)
                Init(data.Format.Width, data.Format.Height, frameRate, bitsPerPixel);

            byte[] encoded = Encode(data.Data);
            if (encoded == null)
                return null;

            // The output carries the encoder's stored frame rate and size, not those of the input
            // format.
            return new VideoData(new VideoFormat(this.videoType, FrameRate, new Resolution(CurrentWidth, CurrentHeight), 0), encoded, this.videoType, data.Timestamp);
        }

        ~H263Encoder()
        {
            CleanUp();
        }

        public void Dispose()
        {
            CleanUp();
            GC.SuppressFinalize(this);
        }

        private void CleanUp()
        {
            // Whichever of Dispose and the finalizer comes first does the release; the other
            // returns here.
            if (Interlocked.Exchange(ref this.cleanedUp, 1) != 0) return;

            // Under the lock, so an Encode in progress finishes first; no size is left for a later
            // Encode.
            lock (this.sync)
            {
                if (this.instance != IntPtr.Zero)
                {
                    NativeAPI.ReleaseH263Encoder(this.instance);
                }
                this.CurrentHeight = 0;
                this.CurrentWidth = 0;
            }
        }

        /// <summary>
        /// Returns null when no size is set (before a successful Init, after a failed re-Init, or
        /// after CleanUp) or when the native call returns any status other than Ok.
        /// </summary>
        public byte[] Encode(byte[] d)
        {
            //pointer access must be synchron
            lock (this.sync)
            {
                if (CurrentHeight == 0 || CurrentWidth == 0) return null;
                // The native call is handed a copy of the caller's frame, not the caller's array.
                var encodedData = new byte[d.Length];
                Array.Copy(d, encodedData, d.Length);

                byte[] data = null;
                IntPtr ptrCompressedData;
                int compressedLength;

                var error = NativeAPI.H263Encode(instance, encodedData, encodedData.Length, out ptrCompressedData, out compressedLength);

                if (error == StatusCode.Ok)
                {
                    data = new byte[compressedLength];
                    // The compressed bytes are copied from the native buffer into a managed array
                    // of the reported length.
                    Marshal.Copy(ptrCompressedData, data, 0, compressedLength);
                }

                return data;
            }
        }

        public int CurrentHeight
        {
            get;
            private set;
        }

        public int CurrentWidth
        {
            get;
            private set;
        }

        public double FrameRate
        {
            get;
            private set;
        }

        public double BitsPerPixel
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns true only when it actually configures the encoder; it returns false after
        /// CleanUp, on native failure, and also when all four values already match, in which case
        /// the encoder stays ready as it is.
        /// </summary>
        public bool Init(int width, int height, double frameRate, double bitsPerPixel)
        {
            lock (this.sync)
            {
                if (this.cleanedUp != 0) return false;
                // Any one of the four values differing, or no setup yet, leads to reconfiguration.
                if (CurrentHeight != height || CurrentWidth != width || !this.isInitialized || FrameRate != frameRate || BitsPerPixel != bitsPerPixel)
                {
                    // Under the lock, so an Encode in progress finishes before the instance is
                    // released.
                    if (this.isInitialized)
                    {
                        NativeAPI.ReleaseH263Encoder(this.instance);
                        this.instance = NativeAPI.CreateH263Encoder();
                        if (NativeAPI.H263EncoderInit(this.instance, width, height, frameRate, bitsPerPixel) == StatusCode.Ok)
                        {
                            this.CurrentHeight = height;
                            this.CurrentWidth = width;
                            this.FrameRate = frameRate;
                            this.BitsPerPixel = bitsPerPixel;
                            return true;
                        }
                        else
                        {
                            // Nothing is reported as ready, so Encode returns null and the next
                            // Init sets the fresh instance up.
                            this.isInitialized = false;
                            this.CurrentHeight = 0;
                            this.CurrentWidth = 0;
                            return false;
                        }
                    }
                    else
                    {
                        // On a first setup, a native failure leaves isInitialized false and the
                        // size unchanged, and the call ends at the final return false.
                        if (NativeAPI.H263EncoderInit(this.instance, width, height, frameRate, bitsPerPixel) == StatusCode.Ok)
                        {
                            this.isInitialized = true;
                            this.CurrentHeight = height;
                            this.CurrentWidth = width;
                            this.FrameRate = frameRate;
                            this.BitsPerPixel = bitsPerPixel;
                            return true;
                        }
                    }
                }

                return false;
            }
        }


        private IntPtr instance;
        /// <summary>
        /// Codec type stamped on every frame, and on its format, that Encode(VideoData) returns.
        /// </summary>
        private readonly VideoType videoType;
        private object sync;
        private int cleanedUp;
        private int counter;
        private bool isInitialized;
    }
}

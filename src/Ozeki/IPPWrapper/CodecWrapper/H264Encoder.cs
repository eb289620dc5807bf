/*
 * Internal wrapper around a native H.264 encoder handle. Init configures it with frame size, frame
 * rate and bits per pixel, and Encode feeds it raw frames; both run under one lock. Reconfiguring
 * an initialised encoder releases the handle and creates a new one before native setup. Encode
 * returns null until a size is set, and again after CleanUp, which Dispose or the finalizer run
 * once.
 */
namespace Ozeki.IPPWrapper.CodecWrapper
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// H264 Encoder
    /// </summary>
    internal class H264Encoder : IDisposable
    {
        private IntPtr instance;
        private object sync;
        private int cleanedUp;
        /// <summary>
        /// Set on the first successful setup and cleared only when a re-setup fails; CleanUp leaves
        /// it as it is and relies on the zeroed size instead.
        /// </summary>
        private bool isInitialized;

        public H264Encoder()
        {
            this.instance = NativeAPI.CreateH264Encoder();
            this.sync = new object();
        }

        ~H264Encoder()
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
                    NativeAPI.ReleaseH264Encoder(this.instance);
                }
                this.CurrentHeight = 0;
                this.CurrentWidth = 0;
            }
        }

        /// <summary>
        /// Returns the compressed bytes, or null when no size is set or the native call fails; the
        /// caller's array is copied before it is handed to native code.
        /// </summary>
        public byte[] Encode(byte[] d)
        {
            //pointer access must be sync
            lock (this.sync)
            {
                if (CurrentHeight == 0 || CurrentWidth == 0) return null;
                var encodedData = new byte[d.Length];
                Array.Copy(d, encodedData, d.Length);

                byte[] data = null;
                IntPtr ptrCompressedData;
                int compressedLength;

                var error = NativeAPI.H264Encode(instance, encodedData, encodedData.Length, out ptrCompressedData, out compressedLength);

                if (error == StatusCode.Ok)
                {
                    data = new byte[compressedLength];
                    // Copies from the native buffer into a managed array of the reported length.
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
        /// Returns true only when the encoder was configured; it returns false after CleanUp, on
        /// native failure, or when nothing differs from the current settings.
        /// </summary>
        public bool Init(int width, int height, double frameRate, double bitsPerPixel)
        {
            lock (this.sync)
            {
                if (this.cleanedUp != 0) return false;
                if (CurrentHeight != height ||
                    CurrentWidth != width ||
                    !this.isInitialized ||
                    BitsPerPixel != bitsPerPixel ||
                    FrameRate != frameRate)
                {
                    var videoStreamInfo = new VideoStreamInfo();
                    // The native stream info gets half the requested frame rate, while FrameRate
                    // stores the requested value, so the comparison above matches the caller's
                    // figure on later calls. Example: Init with 30 passes 15 natively and stores
                    // 30; calling again with 30 and the same other values changes nothing.
                    videoStreamInfo.FrameRate = frameRate / 2;
                    videoStreamInfo.Height = height;
                    videoStreamInfo.Width = width;
                    if (this.isInitialized)
                    {
                        NativeAPI.ReleaseH264Encoder(this.instance);
                        // A fresh handle is created and set up; the old one is not reconfigured.
                        this.instance = NativeAPI.CreateH264Encoder();

                        if (NativeAPI.H264EncoderInit(this.instance, videoStreamInfo, bitsPerPixel, 66, 31) == StatusCode.Ok)
                        {
                            this.CurrentHeight = height;
                            this.CurrentWidth = width;
                            this.BitsPerPixel = bitsPerPixel;
                            this.FrameRate = frameRate;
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
                        // A failed first setup leaves isInitialized false and the size at 0, and
                        // the call falls through to the final return false.
                        if (NativeAPI.H264EncoderInit(this.instance, videoStreamInfo, bitsPerPixel, 66, 31) == StatusCode.Ok)
                        {
                            this.isInitialized = true;
                            this.CurrentHeight = height;
                            this.CurrentWidth = width;
                            this.BitsPerPixel = bitsPerPixel;
                            this.FrameRate = frameRate;
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }
}

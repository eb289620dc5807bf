using System;
using System.Threading;
using Ozeki.IPPWrapper;

namespace Ozeki.Media.MediaHandlers.Video
{
    /// <summary>
    /// Responsible for h264 encoding.
    /// </summary>
    internal class H264Encoder : IDisposable
    {
        /// <summary>
        /// should be only access from one thread!
        /// </summary>
        private IntPtr instance;

        private object sync;
        private int cleanedUp = 0;
        private bool isInitialized = false;

        public H264Encoder()
        {
            instance = NativeAPI.CreateH264Encoder();
            sync = new object();
        }

        ~H264Encoder()
        {
            CleanUp();
        }

        #region IDisposable Members

        public void Dispose()
        {
            CleanUp();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Methods

        private void CleanUp()
        {
            // The native encoder is released only once, whether Dispose, the finalizer or both get
            // here first.
            if (Interlocked.Exchange(ref cleanedUp, 1) > 0)
                return;

            // Under the lock, so an Encode in progress finishes first; no size is left for a later
            // Encode.
            lock (sync)
            {
                if (instance != IntPtr.Zero)
                    NativeAPI.ReleaseH264Encoder(instance);
                this.CurrentHeight = 0;
                this.CurrentWidth = 0;
            }
        }

        #endregion

        public byte[] Encode(byte[] d)
        {
            byte[] retval = null;

            lock (sync)
            {
                // Until Init has succeeded the dimensions are zero, so Encode returns null.
                if (CurrentHeight == 0 || CurrentWidth == 0)
                    return null;
                // The native call always gets a copy, never the caller's array.
                var src = new byte[d.Length];
                Array.Copy(d, src, d.Length);
                IntPtr encoded_data_pointer;
                int encoded_data_size;
                if (NativeAPI.H264Encode(instance, src, src.Length, out encoded_data_pointer, out encoded_data_size)
                                  == Status.H264_Status_OK)
                {
                    retval = new byte[encoded_data_size];
                    System.Runtime.InteropServices.Marshal.Copy(encoded_data_pointer, retval, 0, encoded_data_size);    // Copy the result into the byte[]
                }
                return retval;
            }
        }

        public int CurrentHeight { get; private set; }
        public int CurrentWidth { get; private set; }
        public double FrameRate { get; private set; }
        public double BitsPerPixel { get; private set; }

        /// <summary>
        /// Returns false when the settings match the current ones, so false does not always mean
        /// the native init failed. Settings are compared exactly, including the two doubles.
        /// </summary>
        public bool Init(int width, int height, double frameRate, double bitsPerPixel)
        {
            lock (sync)
            {
                if (cleanedUp != 0) return false;
                if (CurrentHeight != height || CurrentWidth != width || !isInitialized || BitsPerPixel != bitsPerPixel || FrameRate != frameRate)
                {
                    // Changing any setting after a successful init releases the encoder and creates a
                    // new native one. The Current values and the others are updated only when the new
                    // init succeeds; a failed one leaves the encoder not initialized.
                    if (isInitialized)
                    {
                        NativeAPI.ReleaseH264Encoder(instance);
                        instance = NativeAPI.CreateH264Encoder();

                        if (NativeAPI.H264EncoderInit(instance, width, height, frameRate, bitsPerPixel) == Status.H264_Status_OK)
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
                            isInitialized = false;
                            this.CurrentHeight = 0;
                            this.CurrentWidth = 0;
                            return false;
                        }
                    }
                    else
                    {
                        if (NativeAPI.H264EncoderInit(instance, width, height, frameRate, bitsPerPixel) == Status.H264_Status_OK)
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

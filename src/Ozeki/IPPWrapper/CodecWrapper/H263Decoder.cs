/*
 * Wraps a native H.263 decoder handle. Each compressed frame goes to the native decoder under a
 * lock, and the decoder is set up from the first frame it receives. The decoded bytes are copied
 * into a managed array. The frame size and rate reported with each successful decode are kept in
 * properties, which the VideoData overload reads to describe the uncompressed frame it returns.
 * Dispose releases the native handle at most once.
 */
namespace Ozeki.Media.Codec.H263
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Ozeki.IPPWrapper;
    using Ozeki.Media.Video;

    /// <summary>
    /// H263 Decoder
    /// </summary>
    public class H263Decoder : IVideoDecoder, IDisposable
    {
        private IntPtr ptr;
        private object sync;
        private bool isInitialized;
        /// <summary>
        /// Starts at 0 and becomes 1 in CleanUp; the atomic swap there makes only the first caller
        /// release the native handle, even if Dispose is called twice or from two threads.
        /// </summary>
        private int cleanedUp;

        public int CurrentWidth
        {
            get;
            private set;
        }

        public int CurrentHeight
        {
            get;
            private set;
        }

        public double CurrentFrameRate
        {
            get;
            private set;
        }

        public H263Decoder()
        {
            this.ptr = NativeAPI.CreateH263Decoder();
            this.sync = new object();
        }

        /// <summary>
        /// Returns null for an empty array, when native setup has not succeeded, or when the native
        /// decode fails; the size and rate properties change only on success.
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            if (data.Length == 0) return null;

            lock (this.sync)
            {
                // The first non-empty frame is used for native setup; if setup fails, the next
                // call tries again with its own frame, and once it succeeds it is never repeated.
                if (!Init(data)) return null;
                VideoPacket packet;
                var error = NativeAPI.H263Decode(this.ptr, data, data.Length, out packet);

                if (error == StatusCode.Ok)
                {
                    this.CurrentWidth = packet.Width;
                    this.CurrentHeight = packet.Height;
                    this.CurrentFrameRate = packet.FrameRate;

                    var returnData = new byte[packet.DataSize];
                    // The output is copied out of the native buffer into a new array of the
                    // reported size, so the caller gets its own managed bytes.
                    Marshal.Copy(packet.DataPtr, returnData, 0, returnData.Length);

                    return returnData;
                }

                return null;
            }
        }

        /// <summary>
        /// Decodes an H.263 or H.263+ frame into an uncompressed frame; other codecs give null.
        /// </summary>
        public VideoData Decode(VideoData data)
        {
            if (data.Format.CodecType != VideoType.H263 && data.Format.CodecType != VideoType.H263_plus)
                return null;

            byte[] decoded = Decode(data.Data);
            if (decoded == null)
                return null;

            // Width, height and rate are the values the byte-array Decode just stored from the
            // native packet.
            return new VideoData(new VideoFormat(VideoType.Uncompressed, CurrentFrameRate,
                new Resolution(CurrentWidth, CurrentHeight), 0), decoded, data.Timestamp);
        }

        private bool Init(byte[] data)
        {
            if (this.isInitialized) return true;

            this.isInitialized = NativeAPI.H263DecoderInit(this.ptr, data) == StatusCode.Ok;
            return this.isInitialized;
        }

        public void Dispose()
        {
            this.CleanUp();
            GC.SuppressFinalize(this);
        }

        private void CleanUp()
        {
            if (Interlocked.Exchange(ref this.cleanedUp, 1) != 0) return;

            if (this.ptr != IntPtr.Zero)
            {
                NativeAPI.ReleaseH263Decoder(this.ptr);
            }
        }
    }
}

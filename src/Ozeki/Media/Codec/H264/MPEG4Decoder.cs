/*
 * Wraps a native MPEG4 decoder handle, created in the constructor and released at most once by
 * Dispose or the finalizer. Byte-array decoding runs under a lock: each call before a successful
 * native init passes its packet to init, and once that succeeds the same packet is decoded. Each
 * successful decode refreshes the width, height and framerate properties. The VideoData overload
 * filters by codec type and wraps the raw output as uncompressed video carrying the input
 * timestamp.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.IPPWrapper;
using Ozeki.Media.Video;

namespace Ozeki.Media.Codec.H264
{
    #region MPEG4Decoder

    /// <summary>
    /// Simple MPEG4 decoder
    /// </summary>
    public class MPEG4Decoder: IVideoDecoder, IDisposable
    {
        #region Variables

        private IntPtr instance;
        private object sync;
        /// <summary>
        /// Holds 0 until the first CleanUp swaps it to 1.
        /// </summary>
        private int cleanedUp = 0;
        /// <summary>
        /// Read and written only under sync; it becomes true after native init returns Ok and is
        /// never reset.
        /// </summary>
        private bool initialized = false;        

        #endregion


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public MPEG4Decoder()
        {
            instance = NativeAPI.CreateMPEG4Decoder();
            sync = new object();
        }

        /// <summary>
        /// Releases the native handle when Dispose was never called.
        /// </summary>
        ~MPEG4Decoder() { CleanUp(); }        

        #endregion


        #region Properties

        /// <summary>
        /// Current width of the decoded video
        /// </summary>
        public int CurrentWidth { get; private set; }

        /// <summary>
        /// Current height of the decoded video
        /// </summary>
        public int CurrentHeight { get; private set; }

        /// <summary>
        /// Current framerate of the decoded video
        /// </summary>
        public double CurrentFramerate { get; private set; }

        #endregion
        

        #region Methods

        /// <summary>
        /// Release decoder
        /// </summary>
        public void Dispose()
        {
            CleanUp();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Decodes MPEG4 video
        /// </summary>
        /// <param name="data">MPEG4 coded video data</param>
        /// <returns>VideoData object</returns>
        public VideoData Decode(VideoData data)
        {
            // Non-MPEG4 input yields null rather than throwing.
            if (data.Format.CodecType != VideoType.MPEG4)
                return null;

            byte[] decoded = Decode(data.Data);
            if (decoded == null)
                return null;

            // The format reads the properties that the inner Decode just updated, so it must come
            // after that call.
            return new VideoData(new VideoFormat(VideoType.Uncompressed, CurrentFramerate,
                new Ozeki.Media.Video.Resolution(CurrentWidth, CurrentHeight), 0), decoded, data.Timestamp);
        }

        private void CleanUp()
        {
            // Exchange returns the previous value, so only the first caller sees 0 and continues.
            int res = Interlocked.Exchange(ref cleanedUp, 1);
            if (res != 0)
                return;

            if (instance != IntPtr.Zero)
                NativeAPI.ReleaseMPEG4Decoder(instance);
        }

        /// <summary>
        /// Decodes MPEG4 video
        /// </summary>
        /// <param name="data">MPEG4 coded video data</param>
        /// <returns>Decoded data</returns>
        public byte[] Decode(byte[] data)
        {
            // An empty packet returns null without attempting init or a native decode.
            if (data.Length == 0)
                return null;

            lock (sync)
            {
                // Init is retried with each packet until it succeeds; a packet rejected by init is
                // not decoded.
                if (!initialized)
                    Init(data);

                if (!initialized)
                    return null;

                VideoPacket videoPacket;
                StatusCode ret = NativeAPI.MPEG4Decode(instance, data, data.Length, out videoPacket);
                if (ret == StatusCode.Ok)
                {
                    CurrentWidth = videoPacket.Width;
                    CurrentHeight = videoPacket.Height;
                    CurrentFramerate = videoPacket.FrameRate;
                    // The native output is copied into a managed array of DataSize bytes.
                    byte[] result = new byte[videoPacket.DataSize];
                    Marshal.Copy(videoPacket.DataPtr, result, 0, videoPacket.DataSize);                                        
                    return result;
                }
                return null;
            }
        }

        private void Init(byte[] data)
        {
            // Any status other than Ok leaves the flag false.
            initialized = (NativeAPI.MPEG4DecoderInit(instance, data) == StatusCode.Ok);
        }

        #endregion
    }
    #endregion
}

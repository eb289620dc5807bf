/*
 * Drives a native H.264 encoder handle, turning raw frames into encoded bytes and keeping the
 * width, height, frame rate, bitrate, profile and level it was last set up with. Init creates or
 * replaces the native setup under a lock and skips the work when nothing changed. The VideoData
 * Encode re-runs Init whenever an incoming uncompressed frame has a different size, while the
 * byte-array Encode returns null until some Init has succeeded. After CleanUp, no further Init
 * succeeds.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using Ozeki.Common.Logger;
using Ozeki.IPPWrapper;
using Ozeki.Media.Video;

namespace Ozeki.Media.Codec.H264
{
    public class H264Encoder : IDisposable, IVideoEncoder
    {
        /// <summary>
        /// Holds the native encoder handle; Init replaces it with a fresh one when the parameters
        /// change, and CleanUp releases it.
        /// </summary>
        private IntPtr instance;
        private readonly object sync;
        private const int default_frame_rate = 30;
        private bool isInitialized;
        /// <summary>
        /// Set to 1 once by CleanUp through Interlocked.Exchange; Init checks it and refuses setup
        /// after release.
        /// </summary>
        private int cleanedUp;
        private VideoFormat videoFormat;
        private readonly ILog logger;

        public int CurrentHeight { get; private set; }
        public int CurrentWidth { get; private set; }
        public double FrameRate { get; private set; }
        public int BitRate { get; private set; }
        public H264Profile Profile { get; private set; }
        public int Level { get; private set; }
        
        /// <summary>
        /// Counts the bytes produced by the native encoder since the last one-second tick of
        /// bitrateTimer, which resets it.
        /// </summary>
        int bytesEncoded;
		private System.Timers.Timer bitrateTimer;

        public H264Encoder() {
            instance = NativeAPI.CreateH264Encoder();
            sync = new object();
			bitrateTimer = new System.Timers.Timer();
			bitrateTimer.Interval = 1000;
			bitrateTimer.Elapsed += (sender, args) =>
			{
				bytesEncoded = 0;
			};
            // The encoder uses Baseline profile and level 0 until an Init with other values
            // succeeds; the shorter Init overloads reuse these.
            Profile = H264Profile.Baseline;
            Level = 0;
            logger = LogManager.GetLogger("Media.Codec.H264Encoder");
        }

        ~H264Encoder() {
            CleanUp();
        }

        /// <summary>  
        /// Implementation IDisposible interface  
        /// </summary>  
        public void Dispose() {
            CleanUp();
            GC.SuppressFinalize(this);
        }

        private void CleanUp() {
            if (Interlocked.Exchange(ref cleanedUp, 1) != 0)
                return;
            logger.Log(LogLevel.Debug, 0, string.Format("Codec cleanup"));
            // Under the lock, so an Encode in progress finishes first, and a later one finds the
            // encoder not initialized.
            lock (sync) {
                if (instance != IntPtr.Zero)
                    NativeAPI.ReleaseH264Encoder(instance);
                isInitialized = false;
            }
			bitrateTimer.Stop();
        }

        public VideoData Encode(VideoData data) {
            if (data.Format.CodecType != VideoType.Uncompressed) {
                return null;
            }
            // FrameRate, BitRate, Profile and Level are compared with themselves here, so only a
            // new width or height, or a missing setup, leads to Init. The stored frame rate and
            // bitrate are reused, so a new size keeps the old bitrate.
            if (!isInitialized || PicParamsChanged(data.Format.Width, data.Format.Height, FrameRate, BitRate, Profile, Level)) {
                logger.Log(LogLevel.Debug, 0, "Pic parameters changed during encode");
                if (!Init(data.Format.Width, data.Format.Height, FrameRate, BitRate)) {
                    return null;
                }
            }
            var encodedData = Encode(data.Data);
            if (encodedData == null) {
                return null;
            }
            return new VideoData(videoFormat, encodedData, data.Timestamp);
        }

        public byte[] Encode(byte[] d) {
            lock (sync) {
                if (!isInitialized)
                    return null;
                // The native call works on a private copy of the input, so the caller's array is
                // never passed to it.
                var dataCopy = new byte[d.Length];
                Array.Copy(d, dataCopy, d.Length);

                byte[] outData = null;
                IntPtr pOutData;
                int dataLen;
                
				// A nonzero status yields null. On success, dataLen bytes are copied out of native
				// memory into a managed array and added to the running byte count.
				if (NativeAPI.H264Encode(instance, dataCopy, dataCopy.Length, out pOutData, out dataLen) == 0) {
                    outData = new byte[dataLen];
					bytesEncoded += dataLen;
                    Marshal.Copy(pOutData, outData, 0, dataLen);
                }
                return outData;
            }
        }

        public bool Init(int width, int height, double frameRate, int bitrate, H264Profile profile, int level) {
            lock (sync) {
                // A released encoder is not set up again.
                if (cleanedUp != 0)
                    return false;
                // Identical parameters return true without touching the native encoder. Otherwise
                // the old handle is released and a new one created, so the setup below always
                // starts from a fresh instance.
                if (isInitialized) {
                    if (!PicParamsChanged(width, height, frameRate, bitrate, profile, level)) {
                        logger.Log(LogLevel.Warning, 0, "Reinitialization requested, but there is no need for reinitialization");
                        return true;
                    }
                    NativeAPI.ReleaseH264Encoder(instance);
                    instance = NativeAPI.CreateH264Encoder();
                    isInitialized = false;
                }
                else
                {
					// Started whenever setup begins from the uninitialized state, including a
					// retry after a failed Init.
					bitrateTimer.Start();
				}
                // A zero size fails after any old instance has already been replaced, which leaves
                // isInitialized false so that the next Encode tries again.
                if (height == 0 || width == 0) {
                    logger.Log(LogLevel.Warning, 0, "Missing resolution");
                    return false;
                }
                var fr = frameRate;
                // A zero frame rate means 30 for the native setup only. FrameRate below stores the
                // value as given, so a 0 stays 0 and later comparisons still match it.
                if (fr == 0) {
                    fr = default_frame_rate;
                }

                VideoStreamInfo vsi;
                vsi.FrameRate = fr;
                vsi.Height = height;
                vsi.Width = width;
                var br = bitrate;
                // A zero or negative bitrate is derived from medium quality as width x height x
                // its bits per pixel x the effective frame rate. The quality overload with a frame
                // rate of 0 computes a bitrate of 0, lands here, and gets the 30 fps figure.
                if (br <= 0) {
                    br = (int) (width * height * VideoQualityConverter.ConvertToBitsPerPixel(VideoQuality.Medium) * fr);
                }
                logger.Log(LogLevel.Debug, 0, string.Format("Initializing codec with the following parameters: width={0}, height={1},framerate={2}, bitrate={3}, profile={4}, level={5}", width, height, fr, br, profile, level));
                if (NativeAPI.H264EncoderInit(instance, vsi, br, (int) profile, level) != 0) {
                    logger.Log(LogLevel.Warning, 0, "Failed to initialize codec");
                    return false;
                }
                logger.Log(LogLevel.Debug, 0, string.Format("Codec initialized"));
                CurrentWidth = width;
                CurrentHeight = height;
                // The effective bitrate is stored, so a later Init that passes 0 again counts as a
                // change and rebuilds the encoder.
                BitRate = br;
                FrameRate = frameRate;
                Profile = profile;
                Level = level;
                videoFormat = new VideoFormat(VideoType.H264, FrameRate, new Media.Video.Resolution(CurrentWidth, CurrentHeight), 0);
                isInitialized = true;
                return true;
            }
        }

        /// <summary>
        /// Converts the quality to a bitrate first, as width x height x the bits per pixel for that
        /// quality x frame rate, truncated to an int.
        /// </summary>
        public bool Init(int width, int height, double frameRate, VideoQuality quality, H264Profile profile, int level) {
            return Init(width, height, frameRate, (int) (width * height * VideoQualityConverter.ConvertToBitsPerPixel(quality) * frameRate), profile, level);
        }

        public bool Init(int width, int height, double frameRate, int bitrate) {
            return Init(width, height, frameRate, bitrate, Profile, Level);
        }

        public bool Init(int width, int height, double frameRate, VideoQuality quality) {
            return Init(width, height, frameRate, quality, Profile, Level);
        }
        
        private bool PicParamsChanged(int width, int height, double frameRate, int bitrate, H264Profile profile, int level) {
            if (width != CurrentWidth || height != CurrentHeight || frameRate != FrameRate || bitrate != BitRate
                || profile != Profile || level != Level)
                return true;
            return false;
        }
    }
}

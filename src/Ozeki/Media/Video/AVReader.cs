/*
 * Opens a media file through native reader calls and pulls video and audio packets from it one at
 * a time, copying each packet from native memory into a managed byte array. The constructor
 * creates the native handle and records a format for each stream whose info the native side
 * reports. A stream whose info query fails keeps a null format, and its read method then returns
 * null. Both read methods and Dispose lock on sync, so a native read and the release of the handle
 * never overlap, and the disposed flag is checked again inside the lock.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common.Exceptions;
using Ozeki.IPPWrapper;

namespace Ozeki.Media.Video
{
    public class AVReader : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Native reader handle from CreateReader; it is passed to every native call and released
        /// once in Dispose.
        /// </summary>
        private IntPtr instance;
        private object sync;
        /// <summary>
        /// 0 while open and 1 once disposed; it is set only through Interlocked.Exchange.
        /// </summary>
        private int disposed;

        #endregion;

        #region Properties
	    
        public AudioFormat AudioFormat { get; private set; }
        public VideoFormat VideoFormat { get; private set; }

        #endregion;

        #region Constructors

        public AVReader(string filePath)
        {
            sync = new object();
            if (!File.Exists(filePath))
            {
                throw new MediaException((int)MediaExceptions.FileNotFound, "File not found. Path: " + filePath, null);
            }

            // Any non-success status is reported as an unsupported format, since the file's
            // existence was already checked.
            var status = NativeAPI.CreateReader(filePath, out instance);
            if (status != Status.Success)
            {
                throw new MediaException((int)MediaExceptions.NotSupportedFileFormat, "Unsupported file format.", null);
            }

            AudioStreamInfo audioInfo; 
            if (NativeAPI.GetAudioInfo(instance, out audioInfo) == Status.Success)
            {
                // Audio is exposed as PCM, with the sample rate, channel count and sample size
                // that the native side reports.
                AudioFormat = new AudioFormat(audioInfo.SampleRate, audioInfo.Channels, audioInfo.BitsPerSample, AudioType.PCM);
            }

            VideoStreamInfo videoInfo;
           if (NativeAPI.GetVideoInfo(instance, out videoInfo) == Status.Success)
           {
               VideoFormat = new VideoFormat(VideoType.Uncompressed, videoInfo.FrameRate, new Resolution(videoInfo.Width, videoInfo.Height), 0);
           }
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~AVReader()
        {
            Dispose(false);
        }

        #endregion;

        #region Public API

        /// <summary>
        /// Returns the next video packet and its timestamp. It returns null, with timestamp 0, when
        /// the reader is disposed, when there is no video format, when the native read fails, or
        /// when any exception occurs.
        /// </summary>
        public byte[] GetNextVideoData(out double timeStamp)
        {
            timeStamp = 0;
            try
            {
                if (disposed == 1)
                {
                    return null;
                }

                if (VideoFormat == null)
                {
                    return null;
                }

                lock (sync)
                {
                    VideoPacket packet;
                    // The first disposed check avoids the lock; this second one catches a Dispose
                    // that finished while the thread waited for the lock.
                    if (disposed == 1 || NativeAPI.GetNextVideoData(instance, out packet) != Status.Success)
                    {
                        return null;
                    }

                    var data = new byte[packet.DataSize];
                    // Copies DataSize bytes from the native packet into a new managed array, which
                    // the caller receives.
                    Marshal.Copy(packet.DataPtr, data, 0, packet.DataSize);
                    timeStamp = packet.TimeStamp;

                    return data;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Follows the same rules as GetNextVideoData but gives no timestamp, and returns null when
        /// no audio format was found.
        /// </summary>
        public byte[] GetNextAudioData()
        {
        	try
            {
                if (disposed == 1)
				{
                    return null;
				}

				if (AudioFormat == null)
				{
                    return null;
				}

                lock (sync)
                {
                    AudioPacket packet;
                    if (disposed == 1 || NativeAPI.GetNextAudioData(instance, out packet) != Status.Success)
                    {
                        return null;
                    }

                    var data = new byte[packet.DataSize];
                    Marshal.Copy(packet.DataPtr, data, 0, packet.DataSize);

                    return data;
                }
            }
            catch
            {
                return null;
            }
        }
		
		#endregion;

        #region Dispose-Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Exchange makes release run once even if Dispose and the finalizer or two threads
            // race. The lock lets a read in progress finish; a read waiting for it then sees the
            // reader disposed.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            lock (sync)
            {
                NativeAPI.ReleaseReader(instance);
            }
        }

        #endregion;
    }
}

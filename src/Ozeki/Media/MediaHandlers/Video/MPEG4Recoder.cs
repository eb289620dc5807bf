/*
 * Records audio, video or both into an MPEG-4 file. The constructor picks a writer by process
 * pointer size and exposes two handlers that callers feed with media. Each handler's data event
 * captures that stream's format and calls Init. Init sets up the writer and recorders once every
 * stream required by mediaType has reported a format. Dispose releases the recorders and the
 * writer at most once.
 */
using System;
using System.Threading;
using Ozeki.Media.Video;
using Ozeki.VoIP.Media;

namespace Ozeki.Media.MediaHandlers.Video
{
    class MPEG4Recoder : IDisposable
    {
        MediaType mediaType;
        AudioInfo audioInfo;
        VideoInfo videoInfo;
        MPEG4AudioRecorder audioRecorder;
        MPEG4VideoRecorder videoRecorder;
        IMPEG4Writer mpegWriter;
        object sync;
        int disposed = 0;

        bool isInitialized = false;

        public MPEG4Recoder(String path, MediaType mediaType)
        {
            // IntPtr.Size is 4 in a 32-bit process, so the chosen writer class matches the process
            // bitness.
            if(IntPtr.Size == 4)
            {
                mpegWriter = new MPEG4Writer(path);
            }
            else
            {
                mpegWriter = new MPEG4WriterX64(path);
            }


            this.mediaType = mediaType;
            sync = new object();

            audioRecorder = new MPEG4AudioRecorder();
            videoRecorder = new MPEG4VideoRecorder();

            // These events are the only path into Init, so the subscriptions must exist before any
            // media reaches the handlers.
            audioRecorder.AudioDataReceived += audioRecorder_AudioDataReceived;
            videoRecorder.VideoDataReceived += videoRecorder_VideoDataReceived;
        }

        ~MPEG4Recoder()
        {
            Dispose(false);
        }

        public AudioHandler AudioRecoder
        {
            get{
                return audioRecorder;
            }
        }
        public VideoHandler VideoRecoder
        {
            get
            {
                return videoRecorder;
            }
        }

        private void Init()
        {
            // The unlocked test skips the lock once setup is done, and the test inside the lock
            // stops two simultaneous first events from initializing twice.
            if (isInitialized) return;
            lock(sync)
            {
                if (isInitialized) return;

                bool hasAudio = false;
                bool hasVideo = false;
                if ((mediaType & MediaType.Audio) != 0) hasAudio = true;
                if ((mediaType & MediaType.Video) != 0) hasVideo = true;

                // When both streams are required, nothing is initialized until both formats have
                // arrived. A first audio event alone leaves isInitialized false, so a later event
                // runs this check again.
                if (hasAudio && hasVideo)
                {
                    if (audioInfo != null && videoInfo != null) {
                        mpegWriter.Init(audioInfo, videoInfo);
                        audioRecorder.Init(mpegWriter);
                        videoRecorder.Init(mpegWriter, videoInfo);
                        isInitialized = true;
                    }
                }
                else
                {
                    if (hasAudio)
                    {
                        if (audioInfo != null)
                        {
                            mpegWriter.Init(audioInfo);
                            audioRecorder.Init(mpegWriter);
                            isInitialized = true;
                        }
                    }
                    else
                    {
                        // If mediaType has neither flag, no branch runs and isInitialized stays
                        // false.
                        if (hasVideo && videoInfo != null)
                        {
                            mpegWriter.Init(videoInfo);
                            videoRecorder.Init(mpegWriter, videoInfo);
                            isInitialized = true;
                        }
                    }
                }
            }
        }

        private void videoRecorder_VideoDataReceived(object sender, Ozeki.VoIP.VoIPEventArgs<VideoData> e)
        {
            // The format is rebuilt from every frame, but only the value present when Init
            // succeeds reaches the writer and video recorder.
            videoInfo = new Ozeki.Media.Video.VideoInfo(e.Item.MediaFormat.FrameRate, e.Item.MediaFormat.Width, e.Item.MediaFormat.Height);
            Init();
        }

        private void audioRecorder_AudioDataReceived(object sender, Ozeki.VoIP.VoIPEventArgs<AudioData> e)
        {
            //... initialize audio
            audioInfo = new Ozeki.Media.Video.AudioInfo(e.Item.MediaFormat.Channels, e.Item.MediaFormat.SampleRate, e.Item.MediaFormat.BitRate);
            Init();
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Exchange lets only the first caller through, whether that is Dispose on another
            // thread or the finalizer.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            // The finalizer passes false, so the recorders and writer are released only through an
            // explicit Dispose.
            if (disposing)
            {
                // Only managed resources
                
                //... if disposing is true, dispose all managed resources.
                audioRecorder.Dispose();
                videoRecorder.Dispose();
                // The writer is disposed after both recorders that were initialized with it.
                mpegWriter.Dispose();
                
                
            }
        }

        #endregion
    }
}

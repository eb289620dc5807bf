namespace Ozeki.Media.MediaHandlers
{
	using System;
	using System.Threading;

	using Ozeki.Media.MediaHandlers.Video;
	using Ozeki.Media.Video;
	
	internal class VideoPlayer : VideoSender
	{
		private AVReader avReader;
		private FPSTimer fpsTimer;

		private int isStarted;
		
		private int disposed;

		public bool IsPaused { get; private set; }
		public bool IsInitialized { get; private set; }

		private object sync;

		public event EventHandler Stopped;

		public void Init(AVReader avReader)
		{
			this.avReader = avReader;

			IsInitialized = true;
			IsPaused = false;

			this.sync = new object();
			
			fpsTimer = new FPSTimer(this.avReader.VideoFormat.MaxFramerate);
			fpsTimer.Tick += fpsTimer_Tick;
		}

		public void Start()
		{
			// A second Start is ignored unless the player is paused, in which case the timer is
			// restarted and the player is no longer paused.
			if (Interlocked.Exchange(ref isStarted, 1) != 0 && IsPaused == false)
			{
				return;
			}

			IsPaused = false;
			this.fpsTimer.Start();
		}

		public void Pause()
		{
			// Pausing a player that is not started leaves it unpaused and the timer untouched.
			if (isStarted != 1)
			{
				IsPaused = false;

				return;
			}

			IsPaused = true;

			this.fpsTimer.Stop();
		}

		public void Stop()
		{
			bool wasStarted = false;

			// Taking the lock means a stop cannot happen while a frame is being read.
			lock (sync)
			{
				wasStarted = InternalStop();	
			}

			if (wasStarted)
			{
				OnStopped();
			}
		}

		private bool InternalStop()
		{
			// Only the call that moves the state from started to stopped returns true, so Stopped
			// is raised once per run.
			if (Interlocked.Exchange(ref isStarted, 0) != 1)
			{
				return false;
			}

			this.fpsTimer.Stop();

			return true;
		}

		private void fpsTimer_Tick(object sender, EventArgs e)
		{
			if (disposed == 1)
			{
				return;
			}

			if (isStarted == 0)
			{
				return;
			}

			byte[] bytes = null;
			bool wasStopped = false;

			lock (sync)
			{
				try
				{
					double timestamp;

					// Read errors are swallowed; a null result then ends playback as if the end of
					// the file was reached.
					bytes = this.avReader.GetNextVideoData(out timestamp);
				}
				catch
				{
				}
			}

			// No frame means end of stream, so playback stops and Stopped is raised instead of
			// sending data; a Stop that came first has raised it already.
			if (bytes == null)
			{
				wasStopped = InternalStop();
				if (wasStopped)
				{
					OnStopped();
				}
				return;
			}

			SendMediaData(new VideoData(avReader.VideoFormat, bytes, 0));
		}

		private void OnStopped()
		{
			var stopped = this.Stopped;

			if (stopped != null)
			{
				stopped(this, EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Only the first Dispose call runs; later calls return at once.
			if (Interlocked.Exchange(ref disposed, 1) != 0)
			{
				return;
			}

			if (disposing && this.fpsTimer != null)
			{
				this.fpsTimer.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}

/*
 * Wraps a replaceable VideoPlayer behind one handler. Init builds a fresh inner player, forwards
 * its Stopped event as this wrapper's own, and connects it to this wrapper, so its frames arrive
 * in OnDataReceived and are sent on. Start, Stop and Pause share one lock and delegate to the
 * inner player.
 */
namespace Ozeki.Media.MediaHandlers
{
	using System;

	using Ozeki.Media.Video;

	internal class VideoPlayerWrapper : VideoHandler
	{
		private MediaConnector connector;
		
		private object sync;

		public event EventHandler Stopped;

		public VideoPlayerWrapper()
		{
			this.sync = new object();
			this.connector = new MediaConnector();
			
		}

		/// <summary>
		/// Null until the first Init, and the properties and control methods dereference it, so
		/// Init must come first.
		/// </summary>
		protected VideoPlayer InnerVideoPlayer { get; private set; }

		private void InnerVideoPlayer_Stopped(object sender, EventArgs e)
		{
			OnStopped();
		}

		private void OnStopped()
		{
			var stopped = this.Stopped;

			if (stopped != null)
			{
				stopped(this, EventArgs.Empty);
			}
		}

		public bool IsPaused
		{
			get
			{
				return InnerVideoPlayer.IsPaused;
			}
		}

		public bool IsInitialized
		{
			get
			{
				return InnerVideoPlayer.IsInitialized;
			}
		}

		public void Init(AVReader avReader)
		{
			lock (sync)
			{
				// Each Init makes a new inner player, and only the newest one is connected to this
				// wrapper: the player of an earlier Init is released first.
				Dispose();
				this.InnerVideoPlayer = new VideoPlayer();

				this.InnerVideoPlayer.Stopped += InnerVideoPlayer_Stopped;

				this.InnerVideoPlayer.Init(avReader);

				this.connector.Connect(InnerVideoPlayer, this);
			}
		}

		public void Start()
		{
			lock (sync)
			{
				this.InnerVideoPlayer.Start();
			}    
		}

		public void Stop()
		{
			lock (sync)
			{
				this.InnerVideoPlayer.Stop();
			}
		}

		public void Pause()
		{
			lock (sync)
			{
				this.InnerVideoPlayer.Pause();
			}
		}

		/// <summary>
		/// Unhooks the event and disconnects before disposing, so a released player no longer feeds
		/// this wrapper. Before any Init it does nothing.
		/// </summary>
		public void Dispose()
		{
			if (this.InnerVideoPlayer == null)
			{
				return;
			}

			this.InnerVideoPlayer.Stopped -= InnerVideoPlayer_Stopped;

			this.connector.Disconnect(InnerVideoPlayer, this);

			this.InnerVideoPlayer.Dispose();
		}

		public override void OnDataReceived(object sender, VideoData data)
		{
			SendData(data);
		}
	}
}

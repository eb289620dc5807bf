using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media.Video;

namespace Ozeki.Media.MediaHandlers
{
	/// <summary>
	/// Base class for a component that both receives and sends video. Incoming frames go to
	/// OnDataReceived, and SendData raises MediaDataSent.
	/// </summary>
	public abstract class VideoHandler : DisposableClass, IVideoSender, IMediaSender<VideoData, VideoFormat>, IVideoReceiver, IMediaReceiver<VideoData, VideoFormat>
	{
		/// <summary>
		/// Video data sent event
		/// </summary>
		public event EventHandler<VideoData> MediaDataSent;

		/// <summary>
		/// List of supported receive formats.
		/// </summary>
		public List<VideoFormat> ReceiveFormats
		{
			get;
			private set;
		}

		/// <summary>
		/// Receive formats changed event
		/// </summary>
		public event EventHandler ReceiveFormatsChanged;

		/// <summary>
		/// This method is called when data has been received from a connected IMediaSender.
		/// </summary>
		/// <param name="sender">IMediaSender object which sent the media data</param>
		/// <param name="data">Media data which was sent</param>
		public abstract void OnDataReceived(object sender, VideoData data);

		protected VideoHandler()
		{
			// The default is uncompressed frames only, so a subclass must call SetSupportedFormats
			// to accept encoded video.
			SetSupportedFormats(new VideoFormat(VideoType.Uncompressed));
		}

		/// <summary>
		/// Sends a piece of media data to all receivers.
		/// </summary>
		/// <param name="data">Media data to be sent</param>
		protected void SendData(VideoData data)
		{
			// Copying the delegate first stops a concurrent unsubscribe from nulling it between
			// the check and the call.
			var ev = MediaDataSent;
			if (ev != null)
			{
				ev(this, data);
			}
		}

		/// <summary>
		/// Sets which media formats are supported by the media receiver.
		/// </summary>
		/// <param name="formats">List of the supported media formats.</param>
		protected void SetSupportedFormats(params VideoFormat[] formats)
		{
			// The list is replaced as a whole and is not changed in place. Subscribers are told
			// after the new list is in place.
			ReceiveFormats = formats.ToList();
			var ev = ReceiveFormatsChanged;
			if (ev != null)
			{
				ev(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets preferred media formats in order of preference.
		/// </summary>
		/// <param name="formats">List of preferred media formats in order of preference.</param>
		public virtual void SetPreferredSendFormats(List<VideoFormat> formats)
		{
		}

		void IVideoSender.ReceiverConnected(IVideoReceiver receiver)
		{
			ReceiverConnected(receiver);
		}

		void IVideoSender.ReceiverDisconnected(IVideoReceiver receiver)
		{
			ReceiverDisconnected(receiver);
		}

		void IVideoReceiver.SenderConnected(IVideoSender sender)
		{
			SenderConnected(sender);
		}

		void IVideoReceiver.SenderDisconnected(IVideoSender sender)
		{
			SenderDisconnected(sender);
		}

		protected virtual void SenderConnected(IVideoSender sender)
		{
		}

		protected virtual void SenderDisconnected(IVideoSender sender)
		{
		}

		protected virtual void ReceiverConnected(IVideoReceiver receiver)
		{
		}

		protected virtual void ReceiverDisconnected(IVideoReceiver receiver)
		{
		}
	}
}

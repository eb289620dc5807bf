using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media.MediaHandlers
{
	/// <summary>
	/// Base class for a component that both receives and sends audio. Incoming audio goes to
	/// OnDataReceived, and SendData raises MediaDataSent.
	/// </summary>
	public abstract class AudioHandler : DisposableClass, IAudioSender, IMediaSender<AudioData, AudioFormat>, IAudioReceiver, IMediaReceiver<AudioData, AudioFormat>
	{
		/// <summary>
		/// Audio data sent event
		/// </summary>
		public event EventHandler<AudioData> MediaDataSent;

		/// <summary>
		/// List of supported receive formats.
		/// </summary>
		public List<AudioFormat> ReceiveFormats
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
		public abstract void OnDataReceived(object sender, AudioData data);

		protected AudioHandler()
		{
			// The default is PCM only, so a subclass must call SetSupportedFormats
			// to accept encoded audio.
			SetSupportedFormats(new AudioFormat(AudioType.PCM));
		}

		/// <summary>
		/// Sends a piece of media data to all receivers.
		/// </summary>
		/// <param name="data">Media data to be sent</param>
		protected void SendData(AudioData data)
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
		protected void SetSupportedFormats(params AudioFormat[] formats)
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
		public virtual void SetPreferredSendFormats(List<AudioFormat> formats)
		{
		}

		void IAudioSender.ReceiverConnected(IAudioReceiver receiver)
		{
			ReceiverConnected(receiver);
		}

		void IAudioSender.ReceiverDisconnected(IAudioReceiver receiver)
		{
			ReceiverDisconnected(receiver);
		}

		void IAudioReceiver.SenderConnected(IAudioSender sender)
		{
			SenderConnected(sender);
		}

		void IAudioReceiver.SenderDisconnected(IAudioSender sender)
		{
			SenderDisconnected(sender);
		}

		protected virtual void SenderConnected(IAudioSender sender)
		{
		}

		protected virtual void SenderDisconnected(IAudioSender sender)
		{
		}

		protected virtual void ReceiverConnected(IAudioReceiver receiver)
		{
		}

		protected virtual void ReceiverDisconnected(IAudioReceiver receiver)
		{
		}
	}
}

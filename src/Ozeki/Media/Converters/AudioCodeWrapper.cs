/*
 * Adapts a byte-level ICodec to the audio encoder and decoder interfaces. Encode accepts only PCM
 * and queues it in a buffer sized from the format. It then encodes what the buffer releases and
 * stamps the result with the stored format and the input timestamp. Decode passes bytes straight
 * to the codec, and any failure in Encode becomes a null result.
 */
using System;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media.Audio;
using Ozeki.Media.Codec;

namespace Ozeki.Media.Converters
{
	public class AudioCodeWrapper : DisposableClass, IAudioEncoder, IAudioDecoder, IDisposable
	{
		private ICodec codec;
		private AudioFormat format;
		private IMediaBuffer mediaBuffer;
		private int disposed;

		public AudioCodeWrapper(ICodec codec, AudioFormat format)
		{
			this.format = format;
			this.codec = codec;
			this.mediaBuffer = MediaBuffer.Create(MediaBufferType.PacketQueue, format.GetByteSize());
		}

		public AudioData Encode(AudioData data)
		{
		    if (this.disposed == 1)
		    {
		        return null;
		    }
			try
			{
				if (data.Format.AudioCodecType != AudioType.PCM)
				{
					return null;
				}
				this.mediaBuffer.Put(data.Data);
				byte[] dataToEncode = this.mediaBuffer.Get();
				if (dataToEncode == null)
				{
					return null;
				}
				byte[] encodedData = this.codec.Encode(dataToEncode);
				if (encodedData == null)
				{
					return null;
				}
				return new AudioData(this.format, encodedData, data.Timestamp);
			}
			catch
			{
				return null;
			}
		}

		public AudioData Decode(AudioData data)
		{
			byte[] decodedData = this.codec.Decode(data.Data);
			AudioData result = new AudioData(this.format, decodedData, data.Timestamp);
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			// The exchange lets only the first Dispose call release the buffer and codec, and
			// Encode checks the same flag so it returns null from then on.
			if (Interlocked.Exchange(ref disposed, 1) != 0)
				return;

			mediaBuffer.Dispose();

			var disposableCodec = codec as IDisposable;
			if (disposableCodec != null)
			{
				disposableCodec.Dispose();
			}
		}
	}
}

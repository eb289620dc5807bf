/*
 * Keeps one audio decoder per input format, made lazily by CodecFactory and reused, with creation
 * and decoding both done under a lock on the dictionary. Null input, disposal, an unsupported
 * format or an exception give null.
 */
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media.Audio;

namespace Ozeki.Media.Converters
{
	internal class AudioDecoderCache : DisposableClass
	{
		private Dictionary<AudioFormat, IAudioDecoder> decoders;
		private int disposed;

		public AudioDecoderCache()
		{
			decoders = new Dictionary<AudioFormat, IAudioDecoder>();
		}

		public AudioData Decode(AudioData data)
		{
			if (data == null)
			{
				return null;
			}
			lock (decoders)
			{
				if (disposed == 1)
					return null;

				try
				{
					// A format with no decoder, such as PCM, is never stored, so every such call
					// asks the factory again.
					if (!decoders.ContainsKey(data.Format))
					{
						IAudioDecoder decoder = CodecFactory.CreateAudioDecoder(data.Format);
						if (decoder == null)
						{
							return null;
						}
						decoders[data.Format] = decoder;
					}
					return decoders[data.Format].Decode(data);
				}
				catch
				{
					return null;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (Interlocked.Exchange(ref disposed, 1) != 0)
				return;

			// Under the lock, so a Decode adding a decoder finishes first.
			lock (decoders)
			{
				foreach (KeyValuePair<AudioFormat, IAudioDecoder> pair in decoders)
				{
					pair.Value.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}

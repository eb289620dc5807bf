/*
 * Keeps one audio encoder per target format, made lazily by CodecFactory and reused, all under a
 * lock on the dictionary. Disposal, an unsupported format or an exception give null.
 */
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media.Audio;

namespace Ozeki.Media.Converters
{
	internal class AudioEncoderCache : DisposableClass
	{
		private Dictionary<AudioFormat, IAudioEncoder> encoders;
		private int disposed;

		public AudioEncoderCache()
		{
			encoders = new Dictionary<AudioFormat, IAudioEncoder>();
		}

		public AudioData Encode(AudioData data, AudioFormat format)
		{
			lock (encoders)
			{
				if (disposed == 1)
					return null;

				try
				{
					if (!encoders.ContainsKey(format))
					{
						IAudioEncoder encoder = CodecFactory.CreateAudioEncoder(format);
						if (encoder == null)
						{
							return null;
						}
						encoders[format] = encoder;
					}
					// The input must be PCM, because the wrapper returns null for any other codec
					// type whatever the target format.
					return encoders[format].Encode(data);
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

			lock (encoders)
			{
				foreach (KeyValuePair<AudioFormat, IAudioEncoder> pair in encoders)
				{
					pair.Value.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}

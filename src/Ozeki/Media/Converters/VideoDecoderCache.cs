/*
 * Keeps one video decoder per input format, made by CodecFactory from the codec type on first use
 * and reused, under a lock on the dictionary. Null input, an unknown type or a decoder exception
 * give null.
 */
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media.Video;

namespace Ozeki.Media.Converters
{
	internal class VideoDecoderCache : DisposableClass
	{
		private Dictionary<VideoFormat, IVideoDecoder> decoders;
		private int disposed;

		public VideoDecoderCache()
		{
			decoders = new Dictionary<VideoFormat, IVideoDecoder>();
		}

		public VideoData Decode(VideoData data)
		{
			if (data == null)
			{
				return null;
			}
			lock (decoders)
			{
				// The key is the whole format, so two formats with the same codec type still get
				// separate decoder instances.
				if (!decoders.ContainsKey(data.Format))
				{
					IVideoDecoder decoder = CodecFactory.CreateVideoDecoder(data.Format.CodecType);
					if (decoder == null)
					{
						return null;
					}
					decoders[data.Format] = decoder;
				}
				try
				{
					return decoders[data.Format].Decode(data);
				}
				catch
				{
				}
			}
			return null;
		}

		protected override void Dispose(bool disposing)
		{
			if (Interlocked.Exchange(ref disposed, 1) != 0)
				return;

			foreach (KeyValuePair<VideoFormat, IVideoDecoder> pair in decoders)
			{
				pair.Value.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}

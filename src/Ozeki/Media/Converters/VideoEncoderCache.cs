/*
 * Keeps video encoders in a two-level map keyed by source format, then by destination format, with
 * one encoder per pair. Each encoder is made on first use by CodecFactory from the destination
 * format alone. An unsupported destination returns null before the map changes.
 */
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media.Video;

namespace Ozeki.Media.Converters
{
	internal class VideoEncoderCache : DisposableClass
	{
		private Dictionary<VideoFormat, Dictionary<VideoFormat, IVideoEncoder>> encoders;
		private int disposed;

		public VideoEncoderCache()
		{
			encoders = new Dictionary<VideoFormat, Dictionary<VideoFormat, IVideoEncoder>>();
		}

		public VideoData Encode(VideoData dataToEncode, VideoFormat destFormat)
		{
			lock (encoders)
			{
				VideoFormat srcFormat = dataToEncode.Format;
				// For example, encoding frames in format A to B and then frames in C to B creates
				// two separate encoders, although both are built from B alone.
				if (!encoders.ContainsKey(srcFormat) || !encoders[srcFormat].ContainsKey(destFormat))
				{
					IVideoEncoder encoder = CodecFactory.CreateVideoEncoder(destFormat);
					if (encoder == null)
					{
						return null;
					}
					if (!encoders.ContainsKey(srcFormat))
					{
						encoders[srcFormat] = new Dictionary<VideoFormat, IVideoEncoder>();
					}
					encoders[srcFormat][destFormat] = encoder;
				}
				return encoders[srcFormat][destFormat].Encode(dataToEncode);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (Interlocked.Exchange(ref disposed, 1) != 0)
				return;

			foreach (var formatEncoders in encoders.Values)
			{
				foreach (var encoder in formatEncoders.Values)
				{
					encoder.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}

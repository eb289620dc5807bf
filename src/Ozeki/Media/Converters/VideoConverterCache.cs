/*
 * Keeps one BitmapResizer per destination resolution, created on first request and reused, with
 * lookup and resizing done under a lock on the dictionary.
 */
using System.Collections.Generic;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media.Video;
using Ozeki.Media.Video.Converters;

namespace Ozeki.Media.Converters
{
	internal class VideoConverterCache : DisposableClass
	{
		private Dictionary<Resolution, BitmapResizer> resizers;
		private int disposed;

		public VideoConverterCache()
		{
			resizers = new Dictionary<Resolution, BitmapResizer>();
		}

		public VideoData Resize(VideoData data, Resolution destResolution)
		{
			lock (resizers)
			{
				// Resolution is the dictionary key, so its equality decides whether two requests
				// share one resizer.
				if (!resizers.ContainsKey(destResolution))
				{
					resizers[destResolution] = new BitmapResizer(destResolution.Width, destResolution.Height, 3);
				}
				return resizers[destResolution].Resize(data);
			}
		}

		protected override void Dispose(bool disposing)
		{
			Interlocked.Exchange(ref disposed, 1);
		}
	}
}

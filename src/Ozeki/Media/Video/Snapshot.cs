/*
 * Holds one video frame and converts its raw bytes on demand into a System.Drawing Image or a WPF
 * BitmapSource. Each call converts the same stored frame again with the converter prepared in the
 * constructor.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using Ozeki.Media.Video.Converters;

namespace Ozeki.Media.Video
{
	public class Snapshot
	{
		private BitmapSourceConverter bitmapSourceConverter;
        private BitmapConverter bitmapConverter;
        /// <summary>
        /// The frame whose Data bytes either converter reads on each call.
        /// </summary>
        private VideoData video;

		public Snapshot(VideoData video)
		{
	        this.video = video;
            bitmapSourceConverter = new BitmapSourceConverter();
            bitmapConverter = new BitmapConverter();
            // Both converters are sized from the frame format.
            bitmapSourceConverter.Init(video.Format.Width, video.Format.Height);
            bitmapConverter.Init(video.Format.Width, video.Format.Height);
		}

        public Image ToImage()
        {
             return bitmapConverter.ByteArrayToObject(video.Data);
        }

        public BitmapSource ToBitmapSource()
        {
            return bitmapSourceConverter.ByteArrayToObject(video.Data);
        }
    }
}

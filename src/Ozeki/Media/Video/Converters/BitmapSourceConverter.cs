using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ozeki.Media.Video.Converters
{
    /// <summary>
    /// Turns an uncompressed frame (3 bytes per pixel, blue, green, red, rows top down) into a
    /// WPF bitmap.
    /// </summary>
    public class BitmapSourceConverter
    {
        private int width;
        private int height;

        /// <summary>
        /// Sets the size of the frames to convert.
        /// </summary>
        public void Init(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public BitmapSource ByteArrayToObject(byte[] data)
        {
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null, data, width * 3);
        }
    }
}

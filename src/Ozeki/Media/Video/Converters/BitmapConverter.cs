using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Ozeki.Media.Video.Converters
{
    /// <summary>
    /// Turns an uncompressed frame (3 bytes per pixel, blue, green, red, rows top down) into a
    /// System.Drawing bitmap.
    /// </summary>
    public class BitmapConverter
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

        public Image ByteArrayToObject(byte[] data)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
                Marshal.Copy(data, y * width * 3, bits.Scan0 + y * bits.Stride, width * 3);
            bitmap.UnlockBits(bits);
            return bitmap;
        }
    }
}

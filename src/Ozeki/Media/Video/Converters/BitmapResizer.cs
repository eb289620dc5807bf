/*
 * Fits raw frames of any size into a fixed output size given at construction, keeping the aspect
 * ratio and centering the picture. A frame already at the output size is returned unchanged. A
 * frame smaller in both dimensions is copied unscaled into the center, and a larger one is first
 * shrunk by nearest-neighbour sampling and then centered. Init computes the ratio and centering
 * offsets that AdjustCenter uses. It is called again after shrinking so that the offsets match the
 * shrunk size.
 */
using System;

namespace Ozeki.Media.Video.Converters
{
	public class BitmapResizer
    {
        private int initialWidth;
        private int initialHeight;

        private int bytesPerPixel;
        private int initialStride;

		/// <summary>
		/// Output resolution, placed in the format of every frame returned by Resize(VideoData).
		/// </summary>
		private Resolution resolution;

        private int resizedWidth;
        private int resizedHeight;

        private byte[] resizedImage;
        private int resizedImageStride;

        private byte[] scaledImageData;

        private int currentWidth;
        private int currentHeight;
        private int currentStride;
        private float currentRatio;
        private int currentWidthOffset;
        private int currentWidthOffsetInByte;
        private int currentHeightOffset;

        public BitmapResizer(int width, int height, byte bytesPerPixel = 3)
        {
	        this.initialWidth = width;
            this.initialHeight = height;
            this.bytesPerPixel = bytesPerPixel;
	        this.initialStride = width * bytesPerPixel;

            this.scaledImageData = new byte[height * initialStride];
	        this.resolution = new Resolution(width, height);
        }

        public VideoData Resize(VideoData data)
        {
            // Only uncompressed pixel data can be resized; any other frame yields null.
            if (data.Format.CodecType != VideoType.Uncompressed)
            {
                return null;
            }

            var newData = Resize(data.Data, data.Format.Width, data.Format.Height);
            var format = new VideoFormat(VideoType.Uncompressed, data.Format.MaxFramerate, resolution, 0);

            return new VideoData(format, newData, data.Timestamp);
        }

        public byte[] Resize(byte[] imageData, int width, int height)
        {
            if (initialHeight == height && initialWidth == width)
            {
                return imageData;
            }
				
            Init(width, height);

            // A ratio above 1 means the frame fits in both dimensions, so it is centered without
            // scaling. For example, 320x240 into 640x480 gives ratio 2 and offsets of 160 pixels
            // and 120 rows.
            if (currentRatio > 1f)
            {
                return AdjustCenter(imageData);    
            }

            return ResizeAndAdjustCenter(imageData, width, height);
        }

        private byte[] ResizeAndAdjustCenter(byte[] imageData, int width, int height)
        {
            var ratio = currentRatio;
            var heightAsByte = width * bytesPerPixel;

            // Computes the shrunk size from the ratio. For example, 1280x720 into 640x480 gives
            // ratio min(0.5, 0.667) = 0.5, so the shrunk size is 640x360.
            InitResizedImage(width, height);
            // Running Init again with the shrunk size makes AdjustCenter copy rows of the shrunk
            // width. For 640x360 in 640x480, the height offset becomes (480 - 360) / 2 = 60 rows.
            Init(resizedWidth, resizedHeight);

            for (int y = 0; y < resizedHeight; y++)
            {                
                // Nearest-neighbour sampling: output row y reads source row round(y / ratio),
                // scaled by the source row length in bytes. With ratio 0.5, output row 10 reads
                // source row 20.
                var offset = heightAsByte * Math.Round(y / ratio, 0);
                int newPointerPos = resizedImageStride * y; //multiply by y to move to the next line
                for (int x = 0; x < resizedWidth; x++)
                {
                    var newPointerToSource = (int)(offset + (Math.Round(x / ratio, 0)) * bytesPerPixel);
                    var newPointerToDestination = newPointerPos + (x*bytesPerPixel); //multiply by x to move right
                    Array.Copy(imageData, newPointerToSource, resizedImage, newPointerToDestination, bytesPerPixel);
                }
            }
            return AdjustCenter(resizedImage);
        }

        private void InitResizedImage(int width, int height)
        {
            if (resizedWidth == width && resizedHeight == height)
            {
                return;
            }

            resizedWidth = (int)(width * currentRatio);
            resizedHeight = (int)(height * currentRatio);

            // Assume that orignal image has same 'bytesPerPixel' as initail
            resizedImageStride = resizedWidth * bytesPerPixel;
            resizedImage = new byte[resizedHeight * resizedImageStride];
        }

        private void Init(int width, int height)
        {
            if (currentWidth == width && currentHeight == height)
            {
                return;
            }

            // A new zeroed output buffer is made on each size change, so any area the centered
            // frame does not cover stays zero.
            scaledImageData = new byte[initialHeight * initialStride];

            currentHeight = height;
            currentWidth = width;
            currentStride = currentWidth * bytesPerPixel;

            var ratioX = (float)initialWidth / (float)width;
            var ratioY = (float)initialHeight / (float)height;

            currentWidthOffset = (initialWidth - currentWidth) / 2;
            currentWidthOffsetInByte = currentWidthOffset * bytesPerPixel;
            currentHeightOffset = (initialHeight - currentHeight) / 2;

            // The smaller ratio is the one that makes both dimensions fit inside the output.
            currentRatio = Math.Min(ratioX, ratioY);
        }

        private byte[] AdjustCenter(byte[] imageData)
        {
            for (int y = 0; y < currentHeight; ++y)
            {
                // Copies one row of currentStride bytes into the output, shifted down by the
                // height offset and right by the width offset in bytes.
                Array.Copy(imageData, y * currentStride, scaledImageData, (y + currentHeightOffset) * initialStride + currentWidthOffsetInByte, currentStride);
            }

            return scaledImageData;
        }


    }

}

namespace Ozeki.Media.Video
{
    /// <summary>
    /// Picture quality of encoded video.
    /// </summary>
    public enum VideoQuality
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Turns a quality into bits per pixel of each frame, and into a bitrate.
    /// </summary>
    public static class VideoQualityConverter
    {
        public static double ConvertToBitsPerPixel(VideoQuality quality)
        {
            switch (quality)
            {
                case VideoQuality.Low:
                    return 0.05;
                case VideoQuality.High:
                    return 0.2;
                default:
                    return 0.1;
            }
        }

        /// <summary>
        /// Bits per second: width × height × bits per pixel × frame rate.
        /// </summary>
        public static int ConvertToBitrate(VideoQuality quality, int width, int height, double frameRate)
        {
            return (int)(width * height * ConvertToBitsPerPixel(quality) * frameRate);
        }
    }
}

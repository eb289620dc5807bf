namespace Ozeki.Media.Codec
{
    /// <summary>
    /// A video codec whose picture size and rate can be set.
    /// </summary>
    public interface IVideoCodecConfigurable
    {
        bool SetEncoderConfig(int width, int height, double frameRate, double bitsPerPixel);
        VideoCodecConfig GetEncoderConfig();
        void SetDecoderConfig(int width, int height, double frameRate);
        VideoCodecConfig GetDecoderConfig();
    }

    /// <summary>
    /// Picture size and frame rate of a video codec.
    /// </summary>
    public class VideoCodecConfig
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public double FrameRate { get; private set; }

        public VideoCodecConfig(int width, int height, double frameRate)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
        }
    }
}

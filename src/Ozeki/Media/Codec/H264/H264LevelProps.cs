namespace Ozeki.Media.Codec.H264
{
    /// <summary>
    /// The limits of an H.264 level (Table A-1): macroblocks per second, macroblocks per frame
    /// and the bitrate in kbit/s; the High profiles allow 1.25 times, High 10 three times the
    /// base bitrate.
    /// </summary>
    public class H264LevelProps
    {
        public int Level { get; private set; }
        public int MaxDecodingSpeed { get; private set; }
        public int MaxFrameSize { get; private set; }
        public int MaxBitrateBase { get; private set; }

        public int MaxBitrateHigh
        {
            get { return MaxBitrateBase * 5 / 4; }
        }

        public int MaxBitrateHigh10
        {
            get { return MaxBitrateBase * 3; }
        }

        public H264LevelProps(int level, int maxDecodingSpeed, int maxFrameSize, int maxBitrateBase)
        {
            Level = level;
            MaxDecodingSpeed = maxDecodingSpeed;
            MaxFrameSize = maxFrameSize;
            MaxBitrateBase = maxBitrateBase;
        }
    }
}

using System;

namespace Ozeki.Media.MP3
{
    /// <summary>
    /// AAC encoder settings.
    /// </summary>
    [Serializable]
    public struct ACC
    {
        public uint dwSampleRate;
        public byte byMode;
        public ushort wBitrate;
        public byte byEncodingMethod;
    }

    /// <summary>
    /// Channel modes of MPEG audio.
    /// </summary>
    public enum MpegMode : uint
    {
        /// <summary>
        /// The real channel modes are 0 to 3. NOT_SET (4) and MAX_INDICATOR (5) come after them.
        /// </summary>
        STEREO = 0,
        JOINT_STEREO = 1,
        DUAL_CHANNEL = 2,
        MONO = 3,
        NOT_SET = 4,
        MAX_INDICATOR = 5,
    }
}

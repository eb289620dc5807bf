/*
 * Lists H.264 profiles; each value is the profile_idc number the H.264 standard assigns to that
 * profile.
 */
namespace Ozeki.Media.Codec.H264
{
    /// <summary>
    /// H264 profiles.
    /// </summary>
    public enum H264Profile
    {
        /// <summary>
        /// Zero is the enum default, so an unassigned profile reads as Unknown.
        /// </summary>
        Unknown = 0,
        CAVLC444 = 44,
        Baseline = 66,
        Main = 77,
        ScalableBaseline = 83,
        Scalablehigh = 86,
        Extended = 88,
        High = 100,
        High10 = 110,
        MultiviewHigh = 118,
        High422 = 122,
        SteroHigh = 128,
        High444 = 144,
        High444Pred = 244,
    }
}

/*
 * Video codec codes with the same values as VideoType, but with no MPEG4 member.
 */
namespace VELVENIXCommon.Codec
{
    public enum VideoCodecType
    {
        Uncompressed = -2,
        H263 = 34,
        H264 = 99,
        H263_plus = 102
    }
}

/*
 * Video format codes: Uncompressed is -2, and the others use positive numbers such as H263 = 34.
 */
namespace Ozeki.Media
{
    public enum VideoType
    {
        Uncompressed = -2,
        H263 = 34,
        H264 = 99,
        H263_plus = 102,
        MPEG4 = 103
    }
}

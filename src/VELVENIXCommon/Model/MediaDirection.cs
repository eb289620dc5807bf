/*
 * Direction of media relative to the client: sent to it or received from it.
 */
namespace VELVENIXCommon.Model
{
    public enum MediaDirection
    {
        ToClient = 0,
        FromClient = 1
    }
}

/*
 * Forces a session to be peer-to-peer (0) or relayed (2); no member has the value 1.
 */
namespace VELVENIXCommon.Model.Route
{
    public enum SessionMode
    {
        ForceP2P = 0,
        ForceRelay = 2
    }
}

/*
 * Which side of a call something applies to: Caller, Callee, or All for both.
 */
namespace VELVENIXCommon.Model.Call
{
    public enum CallParty
    {
        Caller = 0,
        Callee = 1,
        All = 2
    }
}

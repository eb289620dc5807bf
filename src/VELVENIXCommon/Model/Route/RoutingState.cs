/*
 * Outcome of routing a call: calling, no answer, busy, not found, or error.
 */
namespace VELVENIXCommon.Model.Route
{
    public enum RoutingState
    {
        Calling = 0,
        NoAnswer = 1,
        Busy = 2,
        NotFound = 3,
        Error = 4,
    }
}

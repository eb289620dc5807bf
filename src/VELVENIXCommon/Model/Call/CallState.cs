/*
 * Call lifecycle states numbered in steps of ten. They run from Created (0) through setup,
 * ringing, answered and held states to end states such as Completed (130) and Forwarded (170).
 */
namespace VELVENIXCommon.Model.Call
{
    public enum CallState
    {
        Created = 0,
        Setup = 10,
        Error = 20,
        Ringing = 30,
        Queued = 40,
        RingingWithEarlyMedia = 50,
        Forwarding = 60,
        Answered = 70,
        LocalHeld = 80,
        RemoteHeld = 90,
        InactiveHeld = 100,
        Transferring = 110,
        InCall = 120,
        Completed = 130,
        Rejected = 140,
        Cancelled = 150,
        Busy = 160,
        Forwarded = 170
    }
}

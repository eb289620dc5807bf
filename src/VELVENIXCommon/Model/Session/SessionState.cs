/*
 * Session states numbered 0 to 21 with no gaps, unlike the steps of ten in CallState. They run
 * from creation and setup through ringing, in-call, hold and transfer states to end states such as
 * hang-ups, busy, cancelled, error and aborted.
 */
namespace VELVENIXCommon.Model.Session
{
    public enum SessionState
    {
        Created = 0,
        Setup = 1, 
        TransferSetup = 2,
        Ringing = 3,
        InCall = 4,
        CalleeOnHold = 5,
        CallerOnHold = 6,
        OnHold = 7,
        OnHoldInactive = 8,
        TransferRequested = 9,
        Transferring = 10,
        TransferCompleted = 11,
        TransferFailed = 12,
        CallerHungUp = 13,
        CalleeHungUp = 14,
        Redirected = 15,
        NotFound = 16,
        Busy = 17,
        Cancelled = 18,
        NotAnswered = 19,
        Error = 20,
        Aborted = 21
    }
}

/*
 * Actions on a session, such as hold, transfers, forwarding, DTMF and hangup. Their numbers differ
 * from CallAction, so Hold is 1 here but 4 there.
 */
namespace VELVENIXCommon.Model.Session
{
    public enum SessionAction
    {
        Close = 0,
        Hold = 1,
        UnHold = 2,
        AttendedTransfer = 3,
        BlindTransfer = 4,
        Forward = 5,
        SendDtmf = 6,
        Hangup = 7
    }
}

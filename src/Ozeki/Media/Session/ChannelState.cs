/*
 * Enumerates media channel states: Remote states for the other side's actions, Local states for
 * this side's, plus Unknown.
 */
namespace Ozeki.Media.Session
{
    /// <summary>
    /// States of a media channel.
    /// </summary>
    public enum ChannelState
    {
        RemoteAccepted = 0,
        RemoteRejected = 1,
        RemotePendingSendOnly = 2,
        RemotePendingReceiveOnly = 3,
        RemoteOffer = 4,
        RemoteOfferReceiveOnly = 5,
        RemoteHold = 6,
        RemoteUnhold = 7,
        RemoteCancelled = 8,
        RemoteModifiedReceiveOnly = 9,
        LocalAccepted = 10,
        LocalRejected = 11,
        LocalCancel = 12,
        LocalHold = 13,
        LocalUnhold = 14,
        Unknown = 15,
        /// <summary>
        /// Values 16 and 17 follow Unknown, so the Local states do not form one contiguous numeric
        /// range.
        /// </summary>
        LocalAcceptedSendOnly = 16,
        LocalAcceptedReceiveOnly = 17,
    }
}

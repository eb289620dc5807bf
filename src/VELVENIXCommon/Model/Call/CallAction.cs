using System.ComponentModel;

namespace VELVENIXCommon.Model.Call
{
    ///<summary>
    /// May be requested to perform the corresponding call action.
    /// Some of these actions are defined in the section for signaling in relation to user agents and user agent clients (UACs) and user agent servers (UASs).
    /// <list type="table">
    /// <listheader>
    /// <term>Value</term>
    /// <description>Description</description>
    /// </listheader>
    /// <item>
    /// <term>Start</term>
    /// <description>Request a new call with another extension or phone device</description>
    /// </item>
    /// <item>
    /// <term>Reject</term>
    /// <description>Decline an incoming call</description>
    /// </item>
    /// <item>
    /// <term>Hangup</term>
    /// <description>Terminate an established call</description>
    /// </item>
    /// <item>
    /// <term>Accept</term>
    /// <description>Accept an incoming call</description>
    /// </item>
    /// <item>
    /// <term>Hold</term>
    /// <description>Place the call to put it on hold</description>
    /// </item>
    /// <item>
    /// <term>UnHold</term>
    /// <description>Retrieve a call that was placed on hold from the current session so that it is no longer on hold.</description>
    /// </item>
    /// <item>
    /// <term>BlindTransfer</term>
    /// <description>Move call from one destination to another without the involved parties to talk.</description>
    /// </item>
    /// <item>
    /// <term>AttendedTransfer</term>
    /// <description>Move call from one destination to another with the involved parties.</description>
    /// </item>
    /// </list>
    /// </summary>
    public enum CallAction
    {
        /// <summary>
        /// Values are explicit, so the numbers stay fixed if they are stored or sent; add new
        /// actions at the end rather than renumbering.
        /// </summary>
        Start = 0,
        Reject = 1, // callee
        Hangup = 2, // first party      
        Accept = 3, // callee
        Hold = 4,
        Unhold = 5,
        BlindTransfer = 6,
        AttendedTransfer = 7,
    }	
}

namespace VELVENIXCommon.Model.Config
{
    /// <summary>
    /// PSTNMode helps the PeerToPeerProvider to decide which type of connection (PSTN provider) to use.
    /// If the SIPClient mode is used then the server doesn't wait for a remote SIP line with the given id but creates a remote SIP line based on the RemotePSTNURI and uses that line instead.
    /// When the SIPTrunk mode is used the server uses 
    /// the given PSTN SIP line for transmitting the PSTN conversation.
    /// </summary>
    public enum PSTNMode
    {
        ///<summary>
        /// PSTNProvider will create a PSTN remote SIP line based on remote PSTN URI that you set from the 
        /// ServerConfigurationControl's PSTNRemote property (&lt;PSTNRemote&gt; XML element) 
        /// instead of using a remote SIP line with the given SipLineId and use this generated SIP line to transmit the PSTN conversation.
        ///</summary>
        SIPClient = 0,

        ///<summary>
        /// PSTNProvider will use a remote SIP line with the given SipLineId and transmit the PSTN conversation using this SIP line.
        ///</summary>
        SIPTrunk = 1,
    }
}

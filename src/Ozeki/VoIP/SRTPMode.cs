namespace Ozeki.VoIP
{
    /// <summary>
    /// SRTP mode settings for media encryption.
    /// </summary>
    public enum SRTPMode
    {
        /// <summary>
        /// No media encryption.
        /// </summary>
        None,
        /// <summary>
        /// Try media encryption, if possible, use normal RTP if there is no crypto in remote SDP.
        /// </summary>
        Prefer,
        /// <summary>
        /// Use media encryption.
        /// </summary>
        Force
    }
}

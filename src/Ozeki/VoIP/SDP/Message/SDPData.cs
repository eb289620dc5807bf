namespace Ozeki.VoIP.SDP.Message.SDPData
{
    /// <summary>
    /// SDP network type; IN is the Internet.
    /// </summary>
    public enum NetType
    {
        IN
    }

    /// <summary>
    /// SDP address type.
    /// </summary>
    public enum AddressType
    {
        IP4
    }
}

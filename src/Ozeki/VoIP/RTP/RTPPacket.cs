namespace Ozeki.VoIP.RTP.RTPPackets
{
    /// <summary>
    /// An RTP packet that media data was built from.
    /// </summary>
    public class RTPPacket
    {
    }
}

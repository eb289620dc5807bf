/*
 * Contract for converting between MediaDescription and SDPMessage in both directions, reading a
 * description's communication mode, and processing received SDP messages.
 */
using Ozeki.VoIP.SDP.Message;
using Ozeki.Media.Session;


namespace Ozeki.VoIP.SDP.SDPProvider
{
  internal interface ISDPProvider
  {
    SDPMessage CreateSDPMessage(MediaDescription description);

    CommunicationMode GetCommunicationMode(MediaDescription sdp);

    void ProcessSDPMessage(SDPMessage message);

    MediaDescription CreateMediaDescription(SDPMessage message);
  }
}

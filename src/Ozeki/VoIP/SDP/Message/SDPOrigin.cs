/*
 * Holds the six values of an SDP origin line, all of them set only by the constructor because
 * every setter is private. The session id and version stay as strings, while the network and
 * address types use NetType and AddressType.
 */
using Ozeki.VoIP.SDP.Message.SDPData;

namespace Ozeki.VoIP.SDP.Message.SDPFields
{
    /// <summary>
    /// The SDP origin field: o=&lt;username&gt; &lt;sess-id&gt; &lt;sess-version&gt; &lt;nettype&gt;
    /// &lt;addrtype&gt; &lt;unicast-address&gt;.
    /// </summary>
    public class SDPOrigin
    {
        public string Username { get; private set; }
        public string SessionId { get; private set; }
        public string SessionVersion { get; private set; }
        public NetType Nettype { get; private set; }
        public AddressType AddrType { get; private set; }
        public string UnicastAddress { get; private set; }

        /// <summary>
        /// Stores each argument unchanged, null included. Nothing is parsed or validated here.
        /// </summary>
        public SDPOrigin(string username, string sessionId, string sessionVersion, NetType nettype, AddressType addrType, string unicastAddress)
        {
            Username = username;
            SessionId = sessionId;
            SessionVersion = sessionVersion;
            Nettype = nettype;
            AddrType = addrType;
            UnicastAddress = unicastAddress;
        }
    }
}

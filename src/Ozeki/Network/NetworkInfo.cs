using System.Net;
using System.Net.Sockets;

namespace Ozeki.Network
{
    /// <summary>
    /// What this machine uses to reach a remote address.
    /// </summary>
    public class NetworkInfo
    {
        /// <summary>
        /// The local address of the interface that reaches the remote address; null when no
        /// route leads there.
        /// </summary>
        public IPAddress LocalAddress { get; private set; }

        public NetworkInfo(IPAddress localAddress)
        {
            LocalAddress = localAddress;
        }
    }

    public static class IPAddressExtensions
    {
        /// <summary>
        /// Asks the routing table which local address a datagram to the remote address would
        /// leave from; nothing is sent.
        /// </summary>
        public static NetworkInfo GetNetworkInformation(this IPAddress remoteAddress)
        {
            try
            {
                using (var socket = new Socket(remoteAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(remoteAddress, 9);
                    return new NetworkInfo(((IPEndPoint)socket.LocalEndPoint).Address);
                }
            }
            catch (SocketException)
            {
                return new NetworkInfo(null);
            }
        }
    }
}

/*
 * Sends syslog messages over UDP from a socket bound to a given local address on a system-chosen
 * port. The remote address can be set once before connecting; Send connects lazily on first use
 * and drops the message if the socket does not become active.
 */
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Common.SysLog
{
    class SysLogClient
    {
        private readonly IPEndPoint ipLocalEndPoint;
        private readonly UDPClientEx client;

        private string remoteIp;

        public SysLogClient(IPAddress address)
        {
            // 514 is the standard syslog UDP port.
            RemotePort = 514;
            ipLocalEndPoint = new IPEndPoint(address, 0);
            client = new UDPClientEx(ipLocalEndPoint);
        }

        public bool IsActive
        {
            get { return client.IsActive; }
        }
        public int RemotePort { get; set; }
        public string RemoteIp
        {
            get { return remoteIp; }
            set
            {
                // Ignored once an address is set or the socket is connected.
                if (remoteIp == null && !IsActive)
                    remoteIp = value;
            }
        }

        public void Send(SysLogMessage message)
        {
            if (!client.IsActive)
                client.Connect(remoteIp, RemotePort);

            if (!client.IsActive) return;
            // Encoding.ASCII replaces each non-ASCII character with '?'.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(message.ToString());
            client.Send(data, data.Length);
        }

        public void Close()
        {
            // Closed whether or not a send ever connected it, so the bound socket is released.
            client.Close();
        }
    }
}

/*
 * Exposes UdpClient's protected Active flag, true once Connect has set a default remote host.
 */
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Common.SysLog
{
    class UDPClientEx : UdpClient
    {
        public UDPClientEx(IPEndPoint ipe) : base(ipe) { }

        public bool IsActive 
        {
            get { return Active; } 
        }
    }
}

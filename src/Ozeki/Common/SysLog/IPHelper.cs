/*
 * Picks a local address of the requested family by resolving the machine's own host name and
 * returning the first non-loopback entry in DNS order, or null if there is none; Dns errors reach
 * the caller.
 */
using System.Net;
using System.Net.Sockets;

namespace Ozeki.Common.SysLog
{
    static class IPHelper
    {
        public static IPAddress GetAddress(AddressFamily addressFamily)
        {
            string hostname = Dns.GetHostName();
            var ipEntry = Dns.GetHostEntry(hostname);
            var ipAddress = ipEntry.AddressList;
            IPAddress addressToUse = null;

            foreach (var a in ipAddress)
            {
                if (a.AddressFamily == addressFamily && !IPAddress.IsLoopback(a))
                {
                    addressToUse = a;
                    break;
                }
            }
            return addressToUse;
        }
    }
}

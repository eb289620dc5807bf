/*
 * Forwards log events to a syslog server: Append builds the priority from the event level, a
 * header from the host name and current local time, and the message text, then sends the result
 * through a SysLogClient. With no non-loopback IPv4 address no client is made and events are
 * dropped.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Ozeki.Common.Logger;

namespace Ozeki.Common.SysLog
{
    class SysLogLogger : ILogger
    {
        private readonly SysLogClient client;
        private readonly string hostName;
        private bool closed;

        public SysLogLogger(string remoteIPAddress)
        {
            IPAddress address = IPHelper.GetAddress(AddressFamily.InterNetwork);
            hostName = Dns.GetHostName();
            if (address == null) return;

            client = new SysLogClient(address) { RemoteIp = remoteIPAddress };
        }

        public void Close()
        {
            // Repeated calls are harmless; only the first closes the client.
            if (closed) return;
            closed = true;
            if (client != null)
                client.Close();
        }

        public void Append(LogEvent logEvent)
        {
            if (client == null) return;
            var priority = new SysPriority(SysFacility.User, logEvent.Level);
            var header = new SysHeader(hostName, DateTime.Now);
            var message = new SysMessage(logEvent.Message);
            var sysLog = new SysLogMessage(priority, header, message);
            client.Send(sysLog);
        }
    }
}

/*
 * Renders the syslog priority as facility times eight plus severity in angle brackets; facility 1
 * with severity 6 gives "<14>".
 */
using Ozeki.Common.Logger;

namespace Ozeki.Common.SysLog
{
    class SysPriority
    {
        private readonly SysFacility facility;
        private readonly LogLevel severity;

        public SysPriority(SysFacility facility, LogLevel severity)
        {
            this.facility = facility;
            this.severity = severity;
        }

        public override string ToString()
        {
            return string.Format("<{0}>", (int)facility * 8 + severity);
        }
    }
}

/*
 * Joins priority, header and message into one syslog line, such as "<pri>Mar 05 14:07:09 host
 * text", with no space after the priority.
 */
using Ozeki.Common.Logger;

namespace Ozeki.Common.SysLog
{
    class SysLogMessage
    {
        private readonly SysPriority pri;
        private readonly SysHeader header;
        private readonly SysMessage msg;

        public SysLogMessage(SysPriority pri, SysHeader header, SysMessage msg)
        {
            this.pri = pri;
            this.header = header;
            this.msg = msg;
        }

        public override string ToString()
        {
            return string.Format("{0}{1} {2}", pri, header, msg);
        }
    }
}

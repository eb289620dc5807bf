using System;

namespace Ozeki.Common.SysLog
{
    class SysHeader
    {
        private DateTime timeStamp;
        private readonly string hostName;

        public SysHeader(string hostName)
        {
            this.hostName = hostName;
        }
        public SysHeader(string hostName, DateTime timeStamp)
            : this(hostName)
        {
            this.timeStamp = timeStamp;
        }

        public override string ToString()
        {
            // Month, day and 24-hour time, then the host, for example "Mar 05 14:07:09 host". Month
            // names follow the current culture.
            return string.Format("{0} {1}", timeStamp.ToString("MMM dd HH:mm:ss"), hostName);
        }
    }
}

/*
 * Syslog facility numbers from 0 to 23. In a syslog priority the facility is multiplied by 8 and
 * the severity is added, so LOCAL0 (16) with severity 3 gives 131.
 */
namespace Ozeki.Common.SysLog
{
    internal enum SysFacility : int 
    {
        Kernel = 0,
        User = 1,
        Mail = 2,
        System = 3,
        Security = 4,
        Internally = 5,
        Printer = 6,
        News = 7,
        Uucp = 8,
        Cron = 9,
        SECURITY2 = 10,
        FTP = 11,
        NTP = 12,
        AUDIT = 13,
        ALERT = 14,
        CLOCK2 = 15,
        LOCAL0 = 16,
        LOCAL1 = 17,
        LOCAL2 = 18,
        LOCAL3 = 19,
        LOCAL4 = 20,
        LOCAL5 = 21,
        LOCAL6 = 22,
        LOCAL7 = 23
    }
}

/*
 * Kinds of log entry: method entry or exit, hardware information, or a plain message.
 */
namespace Ozeki.Common.Logger
{
    public enum LogType
    {
        EnterMethod = 0,
        ExitMethod = 1,
        HardwareInfo = 2,
        Message = 3
    }
}

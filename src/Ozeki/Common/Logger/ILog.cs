namespace Ozeki.Common.Logger
{
    /// <summary>
    /// A named source of log events, given by LogManager.GetLogger.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Logs a message with the given level and code.
        /// </summary>
        void Log(LogLevel level, int code, string message);
    }
}

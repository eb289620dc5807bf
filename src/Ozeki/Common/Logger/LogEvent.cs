using System;

namespace Ozeki.Common.Logger
{
    /// <summary>
    /// When an action is logged this class is used as an event argument.
    /// </summary>
    public class LogEvent : EventArgs
    {
        /// <summary>
        /// Gets or sets the type (host, remote) of the log event.
        /// </summary>
        public LogType LogType { get; set; }
        /// <summary>
        /// Gets the level of the log.
        /// </summary>
        public LogLevel Level { get; private set; }
        /// <summary>
        /// Gets the name of the logger that created this LogEvent.
        /// </summary>
        public string LoggerName { get; private set; }
        /// <summary>
        /// Gets the event code generated when the Log event was created.
        /// </summary>
        public int EventCode { get; private set; }
        /// <summary>
        /// Gets the message of the log.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Creates an instance of the LogEvent with the given parameters.
        /// </summary>
        /// <param name="logType">The type of log.</param>
        /// <param name="level">The level of log.</param>
        /// <param name="loggerName">The name of the logger.</param>
        /// <param name="eventCode">The code of the log.</param>
        /// <param name="message">The log message.</param>
        public LogEvent(LogType logType, LogLevel level, string loggerName, int eventCode, string message)
        {
            // LogType can still be changed after construction, while the other members are fixed
            // here. No argument is checked, so a null loggerName or message reaches every logger
            // unchanged.
            LogType = logType;
            Level = level;
            LoggerName = loggerName;
            EventCode = eventCode;
            Message = message;
        }
    }
}

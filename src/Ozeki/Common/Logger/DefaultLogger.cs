using System;
using System.Threading;

namespace Ozeki.Common.Logger
{
    /// <summary>
    /// Simple logger implementation
    /// </summary>
   public class DefaultLogger : ILogger
    {
        private readonly ILogger logger;

        /// <summary>
        /// Initializes the logger
        /// </summary>
        /// <param name="logger">It forwards the new log events to this param after formatting</param>
        public DefaultLogger(ILogger logger)
        {
            this.logger = logger;
            // Calibration runs once for every logger created, before any event is formatted.
            Clock.Calibrate();
        }

        /// <summary>
        /// Appends the log event
        /// </summary>
        /// <param name="logEvent">Logged event</param>
        public void Append(LogEvent logEvent)
        {
                    // Records the calling thread, so this must run on the thread that raised the
                    // event.
                    int threadId = Thread.CurrentThread.ManagedThreadId;

                    // Strips the prefix only from the displayed name; the forwarded event keeps
                    // the full logger name.
                    string loggerName = logEvent.LoggerName.Replace("VoIPSDK.", "");
                    // Example line: "03:15:07.042 PM|  7|        Debug|      0|Phone -- text".
                    // Padding keeps the columns aligned; the 12-hour "hh" needs "tt" to tell AM
                    // from PM.
                    string data = DateTime.Now.ToString("hh:mm:ss.fff tt") + "|" +
                                  threadId.ToString().PadLeft(3) + "|" +
                                  logEvent.Level.ToString().PadLeft(13) + "|" +
                                  logEvent.EventCode.ToString().PadLeft(7) + "|" +
                                  loggerName + " -- " +
                                  logEvent.Message;
                    LogEvent finalLog = new LogEvent(logEvent.LogType, logEvent.Level, logEvent.LoggerName, logEvent.EventCode, data);
                    logger.Append(finalLog);
                
            
        }
    }
}

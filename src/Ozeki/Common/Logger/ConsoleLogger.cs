using System;

namespace Ozeki.Common.Logger
{
    /// <summary>
    /// Logger for logging log events to the console
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Appends log events to the console for each logging event
        /// </summary>
        /// <param name="logEvent">The log event</param>
        public void Append(LogEvent logEvent)
        {
            // Writes the name, code and message separated by spaces; level and time are not
            // printed unless an upstream formatter added them to the message.
            Console.WriteLine("{0} {1} {2}",
                              logEvent.LoggerName,
                              logEvent.EventCode,
                              logEvent.Message);
        }

    }
}

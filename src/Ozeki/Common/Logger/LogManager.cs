using System;
using System.Collections.Generic;

namespace Ozeki.Common.Logger
{
    /// <summary>
    /// Gives the named loggers, keeps the registered log messages and hands each event to the
    /// attached loggers.
    /// </summary>
    public static class LogManager
    {
        private static readonly Dictionary<int, KeyValuePair<LogLevel, string>> messages = new Dictionary<int, KeyValuePair<LogLevel, string>>();
        private static readonly List<ILogger> loggers = new List<ILogger>();
        private static readonly object sync = new object();

        static LogManager()
        {
            GeneralLogCodesSource.RegisterLogCodes();
        }

        /// <summary>
        /// Attaches a logger that gets every log event from now on.
        /// </summary>
        public static void Attach(ILogger logger)
        {
            lock (sync)
                loggers.Add(logger);
        }

        /// <summary>
        /// Gives a logger that logs under the given name.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            return new NamedLog(name);
        }

        /// <summary>
        /// Registers the level and the format text of a log code.
        /// </summary>
        public static void RegisterLogMessage(LogLevel level, int code, string message)
        {
            lock (sync)
                messages[code] = new KeyValuePair<LogLevel, string>(level, message);
        }

        /// <summary>
        /// Logs the registered message of the code, formatted with the arguments.
        /// </summary>
        public static void LogWithCode(ILog log, int code, params object[] args)
        {
            KeyValuePair<LogLevel, string> message;
            bool registered;
            lock (sync)
                registered = messages.TryGetValue(code, out message);

            if (registered)
                log.Log(message.Key, code, string.Format(message.Value, args));
            else
                log.Log(LogLevel.Debug, code, string.Join(", ", args));
        }

        /// <summary>
        /// Logs a free-text message under a user code.
        /// </summary>
        public static void LogWithCode(ILog log, UserCode code, params object[] args)
        {
            log.Log(code == UserCode.Debug ? LogLevel.Debug : LogLevel.Trace, (int)code, string.Join(" ", args));
        }

        private static void Append(LogEvent logEvent)
        {
            ILogger[] targets;
            lock (sync)
                targets = loggers.ToArray();

            foreach (ILogger logger in targets)
                logger.Append(logEvent);
        }

        private class NamedLog : ILog
        {
            private readonly string name;

            public NamedLog(string name)
            {
                this.name = name;
            }

            public void Log(LogLevel level, int code, string message)
            {
                Append(new LogEvent(LogType.Message, level, name, code, message));
            }
        }
    }
}

/*
 * Writes log events to a file in DefaultLogger's format: Append passes through a DefaultLogger
 * wrapping the FileLogger, and Close shuts that file.
 */
namespace Ozeki.Common.Logger
{
    public class DefaultFileLogger : ILogger
    {
        private FileLogger fileLogger;
        private ILogger logger;

        public DefaultFileLogger(string path)
            : this(path, false)
        { }

        public DefaultFileLogger(string path, bool append)
        {
            fileLogger = new FileLogger(path, append);
            logger = new DefaultLogger(fileLogger);
        }

        public void Close()
        {
            fileLogger.Close();
        }

        public void Append(LogEvent logEvent)
        {
            logger.Append(logEvent);
        }
    }

}

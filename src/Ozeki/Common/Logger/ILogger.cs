namespace Ozeki.Common.Logger {
    /// <summary>
    /// Defines methods and properties of a logger interface.
    /// </summary>
    public interface ILogger {

        /// <summary>
        /// Appends a log event to an already created log file.
        /// </summary>
        void Append(LogEvent logEvent);

    }
}

using System;
using System.IO;

namespace Ozeki.Common.Logger
{
    /// <summary>
    /// This class implements the ILogger interface.
    /// </summary>
    internal class FileLogger : ILogger
    {
        // ReSharper disable once InconsistentNaming
        private readonly StreamWriter stream;
        // ReSharper disable once InconsistentNaming
        private bool closed;
        /// <summary>
        /// Log failed.
        /// </summary>
        private bool failed;

        /// <summary>
        /// Creates an instance of the FileLogger class with the given path.
        /// </summary>
        /// <param name="path">The path used to establish the file logger.</param>
        public FileLogger(string path)
            : this(path, false)
        {

        }

        /// <summary>
        /// Creates an instance of the FileLogger class with path and append (indicates whether a log file should be cleared (false) or not (true)).
        /// </summary>
        /// <param name="path">The path used to establish the file logger.</param>
        /// <param name="append">Determines if an existing file's content should be appended or not.</param>
        public FileLogger(string path, bool append)
        {
            // A null path is rejected before any directory or file work starts.
            if (path == null) throw new ArgumentException("path cannot be null");

            // Path.GetDirectoryName returns null for a root path such as "C:\", and that case is
            // rejected as invalid.
            string directoryPath = Path.GetDirectoryName(path);
            if (directoryPath == null)
                throw new ArgumentException("Invalid path given");
            // An empty directory part means a bare file name in the working directory, so there is
            // nothing to create.
            if (!Directory.Exists(directoryPath) && !String.IsNullOrEmpty(directoryPath))
                Directory.CreateDirectory(directoryPath);

            // Append applies only when the file already exists. Otherwise the file is created or
            // truncated. FileShare.Read lets others read the log while it is open.
            if (File.Exists(path) && append)
            {
                stream = File.AppendText(path);
            }
            else
            {
                stream = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read));
            }
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        public void Close()
        {
            try
            {
                if (!closed)
                {
                    // The flag is set before Close, so a Close that throws is never retried.
                    // Errors are swallowed so that shutdown does not fail because of the log.
                    closed = true;
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Appends the defined logEvent, writes a line and flushes the stream.
        /// </summary>
        /// <param name="logEvent">The log event to append.</param>
        public void Append(LogEvent logEvent)
        {
            if (failed)
            {
                return;
            }
            // A write error, or an Append after Close, sets failed, so later events are skipped.
            try
            {
                stream.WriteLine(logEvent.Message);
                // Flushing every line puts each entry on disk even if the process ends before Close.
                stream.Flush();
            }
            catch (Exception)
            {
                failed = true;
            }
        }
    }
}

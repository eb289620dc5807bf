/*
 * Writes log messages to numbered files log1.txt, log2.txt and so on in one directory, moving to a
 * new file once the current one reaches 4 MB. The constructor resumes the most recently created
 * log*.txt file, appending if it is within the limit and otherwise opening the next number. Append
 * checks the size before every write and rolls over when needed. CreateLogFile builds the name
 * from the number field and sets FilePath and stream together.
 */
using System;
using System.IO;
using System.Linq;

namespace Ozeki.Common.Logger
{
    internal class LogRotator : ILogger
    {
        private const int MaxLength = 4 * 1024 * 1024; // 4MB
        // ReSharper disable once InconsistentNaming
        private StreamWriter stream;
        private int number;
        private readonly string logDirectory;

        public LogRotator(string logDirectory)
        {
            this.logDirectory = logDirectory;
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            var logDir = new DirectoryInfo(logDirectory);
            // Sorted by creation time rather than by number, so the last entry is the newest file
            // on disk.
            var logFiles = logDir.GetFiles("log*.txt").OrderBy(logFile => logFile.CreationTime);
            number = 1;
            if (logFiles.Count() > 0)
            {
                FileInfo lastFile = logFiles.Last();
                FilePath = lastFile.FullName;
                string fileName = Path.GetFileNameWithoutExtension(FilePath);
                if (fileName != null)
                {
                    // Drops the three-character "log" prefix, so "log7" gives "7"; a name like
                    // "logx" fails TryParse, which sets number to 0, and log0.txt is created.
                    string fileNumber = fileName.Substring(3, fileName.Length - 3);
                    if (int.TryParse(fileNumber, out number))
                    {
                        // Strictly greater, so a file of exactly 4 MB is reopened and the first
                        // Append rolls it over.
                        if (lastFile.Length > MaxLength)
                        {
                            number++;
                            CreateLogFile();
                        }
                        else
                        {
                            stream = File.AppendText(FilePath);
                        }
                    }
                    else
                    {
                        CreateLogFile();
                    }
                }
                else
                {
                    CreateLogFile();
                }
            }
            else
            {
                CreateLogFile();
            }
        }
        private void CreateLogFile()
        {
            FilePath = Path.Combine(logDirectory, String.Format("log{0}.txt", number));
            // File.CreateText overwrites any existing file with the same name.
            stream = File.CreateText(FilePath);
        }
        public void Close()
        {
            try
            {
                stream.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Gets the path of the log file.
        /// </summary>
        public string FilePath { get; private set; }
        /// <summary>
        /// Appends the defined logEvent, writes a line and flushes the stream.
        /// </summary>
        /// <param name="logEvent">The log event to append.</param>
        public void Append(LogEvent logEvent)
        {
            // BaseStream.Length is the file length, including text written before a reopen; the
            // check runs before writing, so a file can end up one message over the limit.
            if (stream.BaseStream.Length < MaxLength)
            {
                stream.WriteLine(logEvent.Message);
                stream.Flush();
            }
            else
            {
                // The message opens the new file.
                stream.Close();
                number++;
                CreateLogFile();
                stream.WriteLine(logEvent.Message);
                stream.Flush();
            }
        }
    }
}

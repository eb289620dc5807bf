/*
 * Checks the loggers: the line layout of the file logger, the default and console loggers,
 * rotation to a new file when the current one is full, the time in a syslog header, and
 * LogManager.LogWithCode, which turns a numeric code into an event level and a message for every
 * attached logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Common.Logger;
using Ozeki.Common.SysLog;
using Xunit;

namespace VELVENIX.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Collects events in memory. Adds are locked because LogManager is static, so events from
        /// other tests can arrive while this one reads.
        /// </summary>
        private class ListLogger : ILogger
        {
            public readonly List<LogEvent> Events = new List<LogEvent>();
            public void Append(LogEvent logEvent) { lock (Events) Events.Add(logEvent); }
        }

        [Fact]
        public void DefaultFileLoggerWritesFormattedLines()
        {
            // The GUID folder does not exist yet, so the file logger must create the folder before
            // ReadAllLines can succeed.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "log.txt");
            var logger = new DefaultFileLogger(path);
            logger.Append(new LogEvent(LogType.Message, LogLevel.Warning, "VoIPSDK.Phone", 42, "hello"));
            logger.Close();

            // The line has five '|' fields. The level and id are padded, hence Trim. The last
            // field is unpadded and keeps only the last dotted part of the logger name, "Phone"
            // from "VoIPSDK.Phone".
            string[] fields = File.ReadAllLines(path)[0].Split('|');
            Assert.Equal(5, fields.Length);
            Assert.Equal("Warning", fields[2].Trim());
            Assert.Equal("42", fields[3].Trim());
            Assert.Equal("Phone -- hello", fields[4]);
        }

        [Fact]
        public void ConsoleAndDefaultLoggerWriteTheEvent()
        {
            var target = new ListLogger();
            new DefaultLogger(target).Append(new LogEvent(LogType.Message, LogLevel.Error, "Name", 7, "text"));
            // The id is right-aligned in a seven-character field before the name and text.
            Assert.EndsWith("|      7|Name -- text", target.Events[0].Message);

            TextWriter original = Console.Out;
            var output = new StringWriter();
            // Console.Out is process-wide, so it is restored in finally even if Append throws.
            Console.SetOut(output);
            try { new ConsoleLogger().Append(target.Events[0]); }
            finally { Console.SetOut(original); }
            Assert.StartsWith("Name 7 ", output.ToString());
        }

        [Fact]
        public void FullLogFileRotatesWithTheMessageAndSysLogHeadersTellTheHour()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            // log1.txt starts at 4 MiB, so the rotator writes the next event to log2.txt, and that
            // line holds only the message text.
            File.WriteAllBytes(Path.Combine(directory, "log1.txt"), new byte[4 * 1024 * 1024]);
            var rotator = new LogRotator(directory);
            rotator.Append(new LogEvent(LogType.Message, LogLevel.Warning, "X", 1, "next"));
            rotator.Close();
            Assert.Equal(new[] { "next" }, File.ReadAllLines(Path.Combine(directory, "log2.txt")));

            Assert.EndsWith(" 14:07:09 host", new SysHeader("host", new DateTime(2026, 3, 5, 14, 7, 9)).ToString());
        }

        [Fact]
        public void LogWithCodeReachesAttachedLoggers()
        {
            var target = new ListLogger();
            // Attach is global and stays in place, so the events are filtered by logger name
            // below. Code 2 gives Debug with its first argument as the text. The registered 91001
            // formats its arguments into "value 3 of four". The unregistered 91002 still carries
            // both arguments. UserCode.AdvancedDebug maps to Trace.
            LogManager.Attach(target);
            LogManager.RegisterLogMessage(LogLevel.Warning, 91001, "value {0} of {1}");
            ILog log = LogManager.GetLogger("X");

            LogManager.LogWithCode(log, 2, "version 1", "b");
            LogManager.LogWithCode(log, 0, "started", "c");
            LogManager.LogWithCode(log, 91001, 3, "four");
            LogManager.LogWithCode(log, 91002, "a", 5);
            LogManager.LogWithCode(log, UserCode.AdvancedDebug, "free text");

            List<LogEvent> mine;
            lock (target.Events) mine = target.Events.FindAll(e => e.LoggerName == "X");
            Assert.Equal(5, mine.Count);
            Assert.Equal(LogLevel.Debug, mine[0].Level);
            Assert.Equal("version 1", mine[0].Message);
            Assert.Equal("started", mine[1].Message);
            mine.RemoveAt(1);
            Assert.Equal(LogLevel.Warning, mine[1].Level);
            Assert.Equal("value 3 of four", mine[1].Message);
            Assert.Contains("a", mine[2].Message);
            Assert.Contains("5", mine[2].Message);
            Assert.Equal(LogLevel.Trace, mine[3].Level);
            Assert.Equal("free text", mine[3].Message);
        }
    }
}

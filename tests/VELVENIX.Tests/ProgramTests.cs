/*
 * Runs the built program as a child process and runs the tone example in-process, checking for a
 * clean exit and for the per-receiver report the example prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace VELVENIX.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartCommandRunsAndExitsZero()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VELVENIX.exe");
            // The executable is started through mono, so the test needs mono on the PATH; the 60
            // second wait makes a hang fail instead of blocking the run.
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void ExamplePrintsWhatEachReceiverGot()
        {
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // Invoking with null arguments needs an entry point that takes no parameters.
            try { Assembly.Load("ToneExample").EntryPoint.Invoke(null, null); }
            finally { Console.SetOut(original); }

            // 50 frames of 20 ms make one second: 16000 samples of 2 bytes give 32000 bytes, while
            // PCMU ends at 8000 bytes, one byte per sample at 8000 Hz.
            Assert.Contains("receiver of PCM 16000 Hz 1 ch 16 bit 20 ms: 50 frames, 32000 bytes", output.ToString());
            Assert.Contains("receiver of PCMU 8000 Hz 1 ch 16 bit 20 ms: 50 frames, 8000 bytes", output.ToString());
        }
    }
}

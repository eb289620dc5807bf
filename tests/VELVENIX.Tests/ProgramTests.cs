using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VELVENIX.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartCommandRunsAndExitsZero()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VELVENIX.exe");
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}

using System;
using System.Diagnostics;

namespace Ozeki.Common.Logger
{
    /// <summary>
    /// Ties the high resolution timer to the wall clock.
    /// </summary>
    public static class Clock
    {
        private static DateTime baseTime = DateTime.Now;
        private static long baseTimestamp = Stopwatch.GetTimestamp();

        /// <summary>
        /// Takes the wall clock and the timer again, together.
        /// </summary>
        public static void Calibrate()
        {
            baseTime = DateTime.Now;
            baseTimestamp = Stopwatch.GetTimestamp();
        }
    }
}

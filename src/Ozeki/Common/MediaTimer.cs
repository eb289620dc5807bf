using System;
using System.Diagnostics;
using System.Threading;

namespace Ozeki.Common
{
    /// <summary>
    /// Raises Tick at a fixed interval on its own thread; the ticks keep to the interval on
    /// average, whatever the handlers take.
    /// </summary>
    public class MediaTimer : IDisposable
    {
        private readonly int interval;
        private volatile Thread thread;

        public event EventHandler Tick;

        public bool IsStarted
        {
            get { return thread != null; }
        }

        /// <param name="interval">Milliseconds between two ticks.</param>
        public MediaTimer(int interval)
        {
            this.interval = interval;
        }

        public void Start()
        {
            if (thread != null)
                return;
            var started = new Thread(Run) { IsBackground = true, Name = "MediaTimer" };
            thread = started;
            started.Start();
        }

        /// <summary>
        /// Does not wait for a tick in progress, so a caller may stop the timer while it holds a
        /// lock that the tick takes; that tick is its thread's last.
        /// </summary>
        public void Stop()
        {
            thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long next = interval;
            while (thread == Thread.CurrentThread)
            {
                long wait = next - clock.ElapsedMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                    continue;
                }
                next += interval;

                var ev = Tick;
                if (ev != null)
                    ev(this, EventArgs.Empty);
            }
        }
    }
}

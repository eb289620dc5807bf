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
        private Thread thread;
        private volatile bool running;

        public event EventHandler Tick;

        public bool IsStarted
        {
            get { return running; }
        }

        /// <param name="interval">Milliseconds between two ticks.</param>
        public MediaTimer(int interval)
        {
            this.interval = interval;
        }

        public void Start()
        {
            if (running)
                return;
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "MediaTimer" };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            Thread current = thread;
            if (current != null && current != Thread.CurrentThread)
                current.Join();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long next = interval;
            while (running)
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

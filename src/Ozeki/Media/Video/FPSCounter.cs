/*
 * Counts the frames reported through Update. Once a second after Start, it publishes the count as
 * FrameRate and resets it, so FrameRate is the number of frames seen in the last full second.
 */
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki.Media.Video
{
	internal class FPSCounter
    {
	    private Timer _timer;
        private int _frames;

        public float FrameRate { get; private set; }

        public FPSCounter()
	    {
            _timer = new Timer(1000);
            _timer.Elapsed += Timer_Elapsed;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Read and reset in one step, so no increment is lost between them.
            FrameRate = Interlocked.Exchange(ref _frames, 0);
        }

        public void Update()
        {
            // The increment is atomic because the timer callback resets the count on a pool
            // thread.
            Interlocked.Increment(ref _frames);
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();            
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}

/*
 * Drives periodic media work from a MediaTimer that fires once per PacketizationTime interval, 20
 * by default. Each tick advances a TimeMapper by that interval and hands its SystemTime to the
 * abstract TimerTick. Subclasses call StartTimer and StopTimer, both guarded by the shared Sync
 * lock. StartTimer must run before any tick because it creates the TimeMapper that the tick
 * handler reads.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Media.MediaHandlers {
    /// <summary>
    /// Media hanlders implement the recording/playback of audio input, or audio output
    /// </summary>
    public abstract class TimerBasedMediaHandler : AudioSender {

        #region Members

        /// <summary>
        /// This stays null until StartTimer runs, and each start replaces it, so a restart resets
        /// the timestamps passed to TimerTick.
        /// </summary>
        private TimeMapper timeMapper;
        private readonly MediaTimer _timer;

        #endregion

        #region Protected properties

        protected object Sync { get; private set; }

        protected uint PacketizationTime { get; private set; }

        #endregion

        #region Constructors

        protected TimerBasedMediaHandler() : this(20) { }

        /// <summary>
        /// The same interval sets the timer period and the step each tick adds to the time mapper.
        /// </summary>
        protected TimerBasedMediaHandler(uint packetizationTime) {
            PacketizationTime = packetizationTime;
            _timer = new MediaTimer((int)PacketizationTime);
            _timer.Tick += InternalTimerTick;
            Sync = new object();
        }

        #endregion

        #region Private methods

        private void InternalTimerTick(object sender, EventArgs e) {
            // With the default of 20, five ticks advance the mapper by 100.
            timeMapper.IncrementExternalTime((int)PacketizationTime);
            TimerTick(timeMapper.SystemTime);
        }

        protected abstract void TimerTick(uint timeStamp);

        #endregion

        #region Dispose method

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Any exception from stopping or disposing the timer is ignored, so base.Dispose
                // still runs.
                try {
                    if (_timer != null) {
                        _timer.Stop();
                        _timer.Tick -= InternalTimerTick;
                        _timer.Dispose();
                    }

                } catch { }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Protected methods

        protected void StartTimer() {
            lock (Sync) {
                if (_timer == null) {
                    return;
                }
                // A second start returns here, so a running mapper is never replaced mid-stream.
                if (_timer.IsStarted) return;
                timeMapper = new TimeMapper(1000, 0);
                _timer.Start();
            }
        }

        protected void StopTimer() {
            lock (Sync) {
                if (_timer == null) {
                    return;
                }
                // Stopping leaves timeMapper in place, but the next StartTimer replaces it.
                if (!_timer.IsStarted) return;
                _timer.Stop();
            }
        }

        #endregion
    }
}

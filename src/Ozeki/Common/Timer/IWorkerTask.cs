/*
 * Declares a startable worker task, a timer's minimum and maximum period, and a choice between
 * one-shot and periodic timer modes.
 */
namespace Ozeki.Common.Timer {
    internal interface IWorkerTask {

        void Start();
    }

    internal struct TimerCaps
    {
        public readonly int periodMin;
        public readonly int periodMax;
    }

    internal enum TimerMode
    {
        OneShot = 0,
        Periodic = 1
    }
}

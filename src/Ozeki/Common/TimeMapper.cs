namespace Ozeki.Common
{
    /// <summary>
    /// Maps elapsed milliseconds of an external clock to the time of a clock of the given rate.
    /// </summary>
    public class TimeMapper
    {
        private readonly int clockRate;
        private readonly int startTime;
        private long externalTime;

        /// <param name="clockRate">Units per second of the mapped clock.</param>
        /// <param name="startTime">The mapped time at external time 0.</param>
        public TimeMapper(int clockRate, int startTime)
        {
            this.clockRate = clockRate;
            this.startTime = startTime;
        }

        /// <summary>
        /// The mapped time of the external time reached so far.
        /// </summary>
        public uint SystemTime
        {
            get { return (uint)(startTime + externalTime * clockRate / 1000); }
        }

        /// <summary>
        /// Advances the external time by the given milliseconds.
        /// </summary>
        public void IncrementExternalTime(int milliseconds)
        {
            externalTime += milliseconds;
        }
    }
}

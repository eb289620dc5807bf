using System;

namespace Ozeki.Media.MediaHandlers
{
    // Event data of a motion detection.
    // If it is true, the detector detected motion.
    // If it is false, the detector do not detected any motion.
    public class MotionDetectionEvent : EventArgs
    {
        /// <summary>
        /// Carries true when motion starts and false when it stops.
        /// </summary>
        public MotionDetectionEvent(bool detection)
        {
            Detection = detection;
        }

        public bool Detection { get; private set; }
    }
}

using System;

namespace Ozeki.Media.MediaHandlers
{
    /// <summary>
    /// Thrown when a frame cannot be processed by the motion detector.
    /// </summary>
    public class MotionDetectorException : Exception
    {
        public MotionDetectorException(string message)
            : base(message)
        {
        }
    }
}

using System;
using Ozeki.Common;

namespace Ozeki.Media.Video
{
    /// <summary>
    /// Ticks once per frame of the given frame rate.
    /// </summary>
    public class FPSTimer : MediaTimer
    {
        public FPSTimer(double frameRate)
            : base((int)Math.Round(1000 / frameRate))
        {
        }
    }
}

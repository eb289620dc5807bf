/*
 * States of audio capture: recording, paused or stopped.
 */
using System.Windows.Forms;

namespace Ozeki.Media.Audio
{
    public enum CaptureState
    {
        Recording = 0,
        Paused = 1,
        Stopped = 2
    }

}

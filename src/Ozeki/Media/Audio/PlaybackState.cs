/*
 * States of audio playback: playing, paused or stopped.
 */
namespace Ozeki.Media.Audio
{
    public enum PlaybackState
    {
        Playing = 0,
        Paused = 1,
        Stopped = 2
    }
}

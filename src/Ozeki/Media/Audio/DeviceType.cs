/*
 * Tells whether an audio device plays sound back or records it.
 */
namespace Ozeki.Media.Audio
{
    public enum DeviceType
    {
        Playback = 0,
        Recording = 1
    }
}

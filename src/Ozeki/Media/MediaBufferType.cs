/*
 * Kinds of media buffer: jitter buffer, stream or packet queue.
 */
namespace Ozeki.Media
{
    public enum MediaBufferType
    {
        JitterBuffer = 0,
        Stream = 1,
        PacketQueue = 2
    }
}

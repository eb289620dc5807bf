namespace Ozeki.Media
{
    /// <summary>
    /// The jitter buffer and the packet queue: both hand out the bytes put in, in order, in
    /// pieces of the fixed size, as the stream buffer does.
    /// </summary>
    public class MediaBufferWrapper : StreamMediaBuffer
    {
        public MediaBufferWrapper(int outputDataSize, bool jitterBuffer)
            : base(outputDataSize)
        {
        }
    }
}

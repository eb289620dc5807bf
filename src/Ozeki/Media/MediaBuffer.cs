namespace Ozeki.Media
{
    /// <summary>
    /// Factory for producing different mediabuffer implementations.
    /// </summary>
    public static class MediaBuffer
    {
        /// <summary>
        /// Create media buffer object instance
        /// </summary>
        /// <param name="outputDataSize">Fix output data size</param>
        /// <returns>The media buffer object</returns>
        public static IMediaBuffer Create(int outputDataSize)
        {
            // When no type is given, a jitter buffer is the default.
            return Create(MediaBufferType.JitterBuffer, outputDataSize);
        }

        /// <summary>
        /// Create media buffer object instance
        /// </summary>
        /// <param name="type">The type of the media buffer</param>
        /// <param name="outputDataSize">Fix output data size</param>
        /// <returns>The media buffer object</returns>
        public static IMediaBuffer Create(MediaBufferType type, int outputDataSize)
        {
            // Jitter buffer and packet queue share one wrapper and differ only in the boolean
            // flag, while a stream gets its own class.
            switch (type)
            {
                case MediaBufferType.JitterBuffer:
                    return new MediaBufferWrapper(outputDataSize, true);
                case MediaBufferType.PacketQueue:
                    return new MediaBufferWrapper(outputDataSize, false);
                case MediaBufferType.Stream:
                    return new StreamMediaBuffer(outputDataSize);
                default:
                    // An unrecognised type returns null instead of throwing, so callers must check
                    // the result.
                    return null;
            }
        }
    }
}

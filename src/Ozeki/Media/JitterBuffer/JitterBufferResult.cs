namespace Ozeki.Media.JitterBuffer
{
    /// <summary>
    /// Results of jitter buffer operations.
    /// </summary>
    internal enum JitterBufferResult
    {
        JITTER_BUFFER_OK = 0,
        JITTER_BUFFER_MISSING = 1,
        JITTER_BUFFER_INSERTION = 2,
        /// <summary>
        /// Errors are negative and outcomes are non-negative, so a sign test separates failures.
        /// </summary>
        JITTER_BUFFER_INTERNAL_ERROR = -1,
        JITTER_BUFFER_BAD_ARGUMENT = -2,
    }
}

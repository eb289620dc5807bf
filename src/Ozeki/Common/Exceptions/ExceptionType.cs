namespace Ozeki.Common.Exceptions
{
    /// <summary>
    /// The error codes that VoIPException takes.
    /// </summary>
    public static class ExceptionType
    {
        public const int CodecError = (int)VoIPExceptions.CodecError;
    }
}

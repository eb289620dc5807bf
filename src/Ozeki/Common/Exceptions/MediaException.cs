using System;

namespace Ozeki.Common.Exceptions
{
    /// <summary>
    /// An error of the media layer; its codes are the MediaExceptions.
    /// </summary>
    public sealed class MediaException : SDKException
    {
        public MediaException(int errorCode, string message, Exception innerException = null)
            : base(errorCode, message, innerException)
        { }
    }
}

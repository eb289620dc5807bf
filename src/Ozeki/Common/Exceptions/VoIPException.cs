using System;

namespace Ozeki.Common.Exceptions
{
    /// <summary>
    /// Represents VoIP Errors that occur during execution.
    /// </summary>
    public sealed class VoIPException : SDKException
    {
        /// <summary>
        /// Initializes a new instance of the VoIPException class, with an error code, message, and an optional inner exception.
        /// </summary>
        /// <param name="errorCode">An error code value explaining the problem.</param>
        /// <param name="message">A message explaining the problem.</param>
        /// <param name="innerException">An optional inner exception that caused the problem. This is an optional parameter with a default of null.</param>
        public VoIPException(int errorCode, string message, Exception innerException = null)
            : base(errorCode, message, innerException)
        { }
    }
}

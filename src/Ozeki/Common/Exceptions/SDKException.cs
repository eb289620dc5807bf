using System;

namespace Ozeki.Common.Exceptions
{
    /// <summary>
    /// SDK exception class.
    /// </summary>
    public class SDKException : Exception
    {
        /// <summary>
        /// Creates an SDKException.and sets error code, message and inner exception.
        /// </summary>
        /// <param name="errorCode">Code of the error.</param>
        /// <param name="message">Error message.</param>
        /// <param name="innerException">Exception that caused this exception to be thrown.</param>
        public SDKException(int errorCode, string message, Exception innerException = null) : base(String.Format("Error Code: {0}. {1}", errorCode, message), innerException)
        {
            // The message already reads "Error Code: 5. text". ErrorCode keeps the number for
            // callers that branch on it.
            ErrorCode = errorCode;
            // Every SDKException carries the same fixed help link.
            HelpLink = "http://www.sdk-help.example/";
        }

        /// <summary>
        /// Gets the code of the error.
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}

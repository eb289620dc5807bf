namespace Ozeki.Common.Exceptions
{
    /// <summary>
    /// Defines exception raised when a license problem occures
    /// </summary>
    public class LicenseException : SDKException
    {
        /// <summary>
        /// Initializes the object
        /// </summary>
        /// <param name="errorCode">Actual error code</param>
        /// <param name="message">Actual error message</param>
        public LicenseException(int errorCode, string message)
            : base(errorCode, message, null)
        {
            
        }
    }
}

using System;
using VELVENIXCommon.Model.Extension;

namespace VELVENIX
{
    /// <summary>
    /// Extension interface which defines an Extension entity.
    /// Extension is model of a sip client.
    /// </summary>
    public interface IExtension
    {
        /// <summary>
        /// Raised when a change in extension data occurs
        /// </summary>
        event EventHandler ExtensionStatusChanged;

        /// <summary>
        /// Gets the Extension Id that Extension automatically created
        /// </summary>
        string ExtensionId { get; }

        /// <summary>
        /// Gets the Extension Name 
        /// </summary>
        string ExtensionName { get; }
        
        /// <summary>
        /// Gets the Extension type 
        /// </summary>
        string ExtensionType { get; }

        /// <summary>
        /// Gets the Extension type enumeration 
        /// </summary>
        VELVENIXCommon.Model.Extension.ExtensionType ExtensionConnectionType { get; }

        /// <summary>
        /// Gets the Extension status with Presentity information 
        /// </summary>
        string ExtensionStatus { get; }

		/// <summary>
		/// Gets the Extension Status Type
		/// </summary>
		string ExtensionStatusType { get; }
        
        /// <summary>
        /// Gets the Extension client type with related information that defined to sip client.
        /// If there is not be defined any it will return null.
        /// </summary>
        string ExtensionClientInfo { get; }
    }


}

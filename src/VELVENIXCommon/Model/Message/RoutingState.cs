namespace VELVENIXCommon.Model.Message
{
    /// <summary>
    /// Routing state enumeration
    /// </summary>
    public enum RoutingState
    {
        /// <summary>
        /// Result of a routing lookup; a separate enum in the Route namespace has the same name, so
        /// check which one is imported.
        /// </summary>
        DestinationNotFound = 0,
        DestinationAccepted = 1,
    }
}

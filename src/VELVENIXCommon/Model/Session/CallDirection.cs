namespace VELVENIXCommon.Model.Session
{
    /// <summary>
    /// Represents the direction of the call. 
    /// Possible values are <see cref="Internal"/>, <see cref="External"/>, <see cref="Inbound"/> and <see cref="Outbound"/>.
    /// </summary>
    public enum CallDirection
    {
        /// <summary>
        /// The call is established between two OPS clients.
        /// </summary>
        Internal = 0,

        /// <summary>
        /// The call is established with the aid of a PSTN gateway.
        /// </summary>
        External = 1,

        /// <summary>
        /// Inbound and Outbound are in the same enum as Internal and External, although the two
        /// pairs describe different aspects of a call.
        /// </summary>
        Inbound = 2,

        Outbound = 3
    }
}

namespace Ozeki.Media.Session
{
  /// <summary>
  /// Communication mode of the media communication.
  /// </summary>
  public enum CommunicationMode
  {
    /// <summary>
    /// Unknow communicaiton mode.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// Bidirectional send receive communication.
    /// </summary>
    SendReceive = 1,
    /// <summary>
    /// Unidrectional sending.
    /// </summary>
    SendOnly = 2,
    /// <summary>
    /// Undirectional receiving.
    /// </summary>
    ReceiveOnly = 3,
    /// <summary>
    /// Inactive communications.
    /// </summary>
    Inactive = 4
  }
}

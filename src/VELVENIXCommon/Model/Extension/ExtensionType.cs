namespace VELVENIXCommon.Model.Extension
{
    /// <summary>
    /// Extension type enumeration.
    /// Currently there are two different type of extension we handled:
    /// "Extension" and "OutsideLine".
    /// <para />
    /// <list type="bullet">
    /// <item>
    /// <term>
    /// Extension:
    /// </term>
    /// <description>
    /// An sip client which is registered on server or asterisk on behalf of server.
    /// </description>
    /// </item>
    /// <item>
    /// <term>
    /// OutsideLine:
    /// </term>
    /// <description>
    /// An sip client that registered the remote access server and it accesses from remote when desired.
    /// </description>
    /// </item>
    /// </list>
    /// </summary>
    public enum ExtensionType
    {
        Extension = 0,
        OutsideLine = 1
    }

}

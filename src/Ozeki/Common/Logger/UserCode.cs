namespace Ozeki.Common.Logger
{
    /// <summary>
    /// Log codes for free-text messages; the values are the matching GeneralLogCodes.
    /// </summary>
    public enum UserCode
    {
        Debug = GeneralLogCodes.Debug,
        AdvancedDebug = GeneralLogCodes.Trace
    }
}

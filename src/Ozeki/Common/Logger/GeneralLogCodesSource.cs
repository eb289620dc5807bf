using Ozeki.Common.Logger;

namespace Ozeki.Common.Logger
{
    /// <summary>
    /// Predefined logging sources and appenders
    /// </summary>
    public static class GeneralLogCodesSource
    {
        private static bool registered;

        /// <summary>
        /// Registers log codes. Doesn't have to be called, it is called by default
        /// </summary>
        public static void RegisterLogCodes()
        {
            // Guards against registering codes 0 and 2 twice; the flag is not synchronized, so
            // concurrent first calls may both register.
            if (registered)
            {
                return;
            }
            registered = true;

            // Both codes pass the event text through unchanged via the single placeholder.
            LogManager.RegisterLogMessage(LogLevel.Debug, (int)GeneralLogCodes.Debug, "{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, (int)GeneralLogCodes.Version, "{0}");
        }
    }
}

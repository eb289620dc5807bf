namespace Ozeki.Common.Logger
{
    /// <summary>
    /// Configuration for logging.
    /// </summary>
    public class LogConfig
    {
        /// <summary>
        /// Gets or sets the level of the network logs.
        /// </summary>
        public LogLevel NetworkLogLevel { get; set; }
        /// <summary>
        /// Gets or sets the level of the SIP logs.
        /// </summary>
        public LogLevel SIPLogLevel { get; set; }
        /// <summary>
        /// Gets or sets the level of the RTP logs.
        /// </summary>
        public LogLevel RTPLogLevel { get; set; }
        /// <summary>
        /// Gets or sets the level of the NAT logs.
        /// </summary>
        public LogLevel NATLogLevel { get; set; }
        /// <summary>
        /// Gets or sets the level of the media logs.
        /// </summary>
        public LogLevel MediaLogLevel { get; set; }
        /// <summary>
        /// Gets or sets the level of the media gateway logs.
        /// </summary>
        public LogLevel MediaGatewayLogLevel { get; set; }

        /// <summary>
        /// Gets or sets the level of the calls logs.
        /// </summary>
        public LogLevel CallLogLevel { get; set; }
        /// <summary>
        /// Gets or sets the level of the PBX logs.
        /// </summary>
        public LogLevel PBXLogLevel { get; set; }
        /// <summary>
        /// Gets or sets whether the calling of the LogEvent is enabled or disabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Creates an instance of the LogConfig with Enabled set to True.
        /// </summary>
        public LogConfig()
        {
            // Only Enabled gets a value. Every per-area level keeps the default value of LogLevel
            // until it is set.
            Enabled = true;
        }
        /// <summary>
        /// Creates an instance of the LogConfig with given LogLevel, Enabled set to True.
        /// </summary>
        /// <param name="logLevel">Maximum level of the logging</param>
        public LogConfig(LogLevel logLevel)
            : this()
        {
            // Sets all eight areas to one level. A new area property needs its own line here, or
            // it stays at the LogLevel default even with this constructor.
            NetworkLogLevel = logLevel;
            SIPLogLevel = logLevel;
            RTPLogLevel = logLevel;
            NATLogLevel = logLevel;
            MediaLogLevel = logLevel;
            MediaGatewayLogLevel = logLevel;

            CallLogLevel = logLevel;
            PBXLogLevel = logLevel;
        }
    }
}

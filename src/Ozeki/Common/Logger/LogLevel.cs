using System;

namespace Ozeki.Common.Logger
{
    /// <summary>
    /// Levels rise with verbosity, so a level filter can compare numbers, for example allowing
    /// everything up to and including a threshold; None at 0 turns off file logging.
    /// </summary>
    [Serializable]
    public enum LogLevel
    {
        /// <summary>
        /// Do not create log file.
        /// </summary>
        None = 0,

        /// <summary>
        /// Must have. 
        /// </summary>
        Error = 1,

        /// <summary>
        /// May be have a big deal.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Optional.       
        /// </summary>
        Information = 3,

        /// <summary>
        /// Optional.
        /// </summary>
        Debug = 4,

        /// <summary>
        /// Optional.
        /// </summary>
        Trace = 5
    }
}

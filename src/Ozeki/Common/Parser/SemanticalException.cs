/*
 * Parse error whose constructors forward to ParseException, using null data and index -1 when no
 * position is given.
 */
using System;

namespace Ozeki.Common.Parser
{
    class SemanticalException : ParseException
    {
        public SemanticalException(string message, string data, int idx)
            : base(message, data, idx) {}

        public SemanticalException(string message)
            : base(message, null, -1) { }

        /// <summary>
        /// Keeps the inner exception but records no data or position.
        /// </summary>
        public SemanticalException(string message, Exception inner)
            : base(message, inner, null, -1) { }

        public SemanticalException(string message, Exception inner, string data, int idx)
            : base(message, inner, data, idx) { }
    }
}

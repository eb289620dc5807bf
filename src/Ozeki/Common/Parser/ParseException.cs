/*
 * Exception thrown when parsing fails, carrying the whole input text and the position where the
 * parser stopped, so a caller can point at the failing place.
 */
using System;

namespace Ozeki.Common.Parser
{
    internal class ParseException : Exception
    {
        public string MessageToParse { get; private set; }
        public int ErrorIdx { get; private set; }

        public ParseException(string message, string messageToParse, int idx)
            : base(message)
        {
            this.MessageToParse = messageToParse;
            this.ErrorIdx = idx;
        }

        public ParseException(string message, Exception innerException, string messageToParse, int idx)
            : base(message, innerException)
        {
            this.MessageToParse = messageToParse;
            this.ErrorIdx = idx;
        }
    }
}

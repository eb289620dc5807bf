/*
 * Hands message, input data and index unchanged to ParseException.
 */
namespace Ozeki.Common.Parser
{
    class ParseRuleException : ParseException
    {
        public ParseRuleException(string message, string data, int idx) : base(message, data, idx) { }
    }
}

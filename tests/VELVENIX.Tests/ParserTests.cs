/*
 * Runs an LLParser subclass over two short inputs and checks that peeks, matches and skips made at
 * or past the end of the input answer false or stop quietly instead of throwing.
 */
using Ozeki.Common.Parser;
using Xunit;

namespace VELVENIX.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// "a" and spaces to the end; any other input takes steps that each reach its end.
        /// </summary>
        private class EndParser : LLParser<string>
        {
            /// <summary>
            /// The result is either Idx after the spaces or a bar-separated trace of each step, so
            /// one string shows every outcome.
            /// </summary>
            protected override string ParseFunction()
            {
                if (PChar('a') && IsChar(' '))
                {
                    SkipSpaces();
                    return Idx.ToString();
                }
                // string.Join takes its arguments left to right, so Idx is read after
                // GetRemains(1) has run.
                string seen = string.Join("|", GetRemains(1), Idx, LookaheadChar('x'), PCrLf(), PString("\rxyz"));
                SkipChars(1);
                seen += "|" + IsChar('x');
                SkipWhiteSpaces();
                return seen;
            }
        }

        [Fact]
        public void StepsAtTheEndOfTheInputAnswerNoMatch()
        {
            Assert.Equal("3", new EndParser().Parse("a  "));
            // For "ab\r" the trace has "b" and index 2, then False from each of the four checks on
            // the lone "\r" and past it.
            Assert.Equal("b|2|False|False|False|False", new EndParser().Parse("ab\r"));
        }
    }
}

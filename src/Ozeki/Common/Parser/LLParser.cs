/*
 * Base for hand-written recursive-descent parsers over a string: a subclass implements
 * ParseFunction with the P* primitives, each of which tries to match at the current position Idx
 * and, on success, advances Idx and pushes the new position onto a history stack, leaving Idx
 * unchanged on failure. Parse or InitParse must run first to set Data, Length and the stacks.
 * Backtracking uses RollBack over history, Try on ArgumentException, or the separate save points
 * of PushIndex and PopIndex. ParseFailed throws ParseException, which Parse turns into a null
 * result.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace Ozeki.Common.Parser
{
    internal abstract class LLParser<T> where T : class
    {
        /// <summary>
        /// Positions reached after each successful step, newest on top; RollBack pops it and
        /// ParserHistory replays it oldest first.
        /// </summary>
        private readonly Stack<int> history;
        /// <summary>
        /// Save points touched only by PushIndex, PopIndex and ThrowIndex, separate from history.
        /// </summary>
        private readonly Stack<int> indexStack;

        protected LLParser()
        {
            Idx = 0;
            history = new Stack<int>();
            indexStack = new Stack<int>();
            // Caps how many items one ParseMany call collects.
            ParseManyMaxItems = 10;
        }

        protected string Data { get; private set; }
        protected string Rest
        {
            // Unconsumed tail of the input; Data must already be set by Parse or InitParse.
            get { return Data.Substring(Idx); }
        }
        protected int Length { get; private set; }
        protected int ParseManyMaxItems { get; set; }

        public int Idx { get; protected set; }

        /// <summary>
        /// Negative counts are ignored; there is no upper bound check, so Idx can pass Length,
        /// after which the P* methods report no match.
        /// </summary>
        protected void SkipChars(int i)
        {
            if (i < 0) return;
            Idx += i;
            history.Push(Idx);
        }

        protected bool LookaheadChar(char c)
        {
            // Looks at the character after the current one, without moving.
            if (Idx + 1 >= Length) return false;
            return Data[Idx + 1] == c;
        }

        public bool IsChar(char c)
        {
            if (Idx >= Length) return false;
            return Data[Idx] == c;
        }

        public void SkipSpaces()
        {
            // Skips only ' '; at end of input it returns without pushing history, otherwise it
            // pushes even when no space was skipped.
            int idx = Idx;
            if (idx >= Length)
            {
                return;
            }
            while (idx < Length && Data[idx] == ' ')
            {
                idx++;
            }
            Idx = idx;
            history.Push(Idx);
        }

        protected void SkipWhiteSpaces()
        {
            int idx = Idx;
            // Treats space, CR, LF and tab as white space and always pushes the resulting
            // position.
            while (idx < Length && (Data[idx] == ' ' || Data[idx] == '\r' || Data[idx] == '\n' || Data[idx] == '\t'))
            {
                idx++;
            }
            Idx = idx;
            history.Push(Idx);
        }

        protected abstract T ParseFunction();

        public virtual T Parse(string data)
        {
            // Resets every piece of state so one parser instance can be reused; history starts
            // with 0 so a full rollback returns to the start.
            Idx = 0;
            Data = data;
            Length = Data.Length;
            history.Clear();
            history.Push(0);
            indexStack.Clear();

            try
            {
                // Any exception, ParseException included, ends up as a null result, so callers see
                // only success or failure.
                return ParseFunction();
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Parses consecutive items by re-parsing the unconsumed tail; it stops at
        /// ParseManyMaxItems items, at the first null, or when the input is used up. With the
        /// default of 10 and input holding 12 items, 10 are returned.
        /// </summary>
        public IEnumerable<T> ParseMany(string data)
        {
            var lst = new List<T>(); ;
            int count = 0;
            var str = data;
            while (true)
            {
                if (count == ParseManyMaxItems)
                {
                    break;
                }
                T parsed = Parse(str);
                if (parsed == null)
                {
                    break;
                }
                lst.Add(parsed);
                if (Data.Length <= Idx)
                {
                    break;
                }
                // Data and Idx still describe the Parse call just made on str, so this keeps only
                // what that call did not consume.
                str = str.Substring(Idx, Data.Length - Idx);
                count++;
            }
            return lst;
        }

        public bool PSpace()
        {
            if (Idx >= Length)
            {
                return false;
            }
            if (Data[Idx] == ' ')
            {
                Idx = Idx + 1;
                history.Push(Idx);
                return true;
            }
            return false;
        }

        public bool PChar(char c)
        {
            if (Idx >= Length)
            {
                return false;
            }
            if (Data[Idx] == c)
            {
                Idx = Idx + 1;
                history.Push(Idx);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses the s string in the case insensitive way.
        /// Changes the Data an adds to the history.
        /// </summary>
        /// <param name="s">string to parse case insensitively</param>
        /// <returns>successfully parsed or not</returns>
        public bool PString(string s)
        {
            return PStringLowerCase(s);
        }

        /// <summary>
        /// Lowercases the pattern and each input character, so "Via" matches "VIA:" and advances 3.
        /// An empty pattern succeeds without moving unless Idx is already at the end, where every
        /// pattern fails.
        /// </summary>
        public bool PStringLowerCase(string s)
        {
            s = s.ToLower();
            if (Idx >= Length)
            {
                return false;
            }
            int i = 0;
            int sLen = s.Length;
            while (i < sLen && Idx + i < Length && Char.ToLower(Data[Idx + i]) == s[i])
            {
                i++;
            }
            if (i == sLen)
            {
                Idx += i;
                history.Push(Idx);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the string to parse started with the pattern.
        /// If so modifies the Data instance variable and adds Data to the History.
        /// </summary>
        /// <param name="pattern">the regular expression to match the current Data</param>
        /// <returns>The match</returns>
        public String PRegex(string pattern)
        {
            if (Idx >= Length) return null;
            var rest = Data.Substring(Idx);
            // The added ^ anchors the pattern at the current position.
            var parsed = Regex.Match(rest, "^" + pattern);
            if (parsed.Success && parsed.Index == 0)
            {
                Idx += parsed.Value.Length;
                history.Push(Idx);
                return parsed.Value;
            }
            return null;
        }

        /// <summary>
        /// Check if the string to parse started with the regular expression
        /// If so modifies the Data instance variable and adds Data to the History.
        /// </summary>
        /// <param name="regexp">the regular expression to match</param>
        /// <returns>the match</returns>
        public String PRegex(Regex regexp)
        {
            if (Idx >= Length) return null;
            var rest = Data.Substring(Idx);
            // A supplied Regex need not be anchored; if its first match starts later in the tail
            // it is rejected, not searched further.
            var parsed = regexp.Match(rest);
            if (parsed.Success && parsed.Index == 0)
            {
                Idx += parsed.Value.Length;
                history.Push(Idx);
                return parsed.Value;
            }
            return null;
        }

        protected string PAlphaNumeric()
        {
            return PRegex("[A-Za-z0-9]");
        }

        protected string PAlphaNumericPlus()
        {
            return PRegex("[A-Za-z0-9]+");
        }
        /// <summary>
        /// Parses INT from the beginning of the data and 
        /// Modifies the Data and the history.
        /// </summary>
        /// <returns>found INT or null</returns>
        public int? PInt()
        {
            var parsed = PRegex("\\d+");
            if (parsed != null)
            {
                // A digit run beyond Int32 range, such as "99999999999", makes int.Parse throw
                // OverflowException, which Try does not catch.
                return int.Parse(parsed);
            }
            return null;
        }

        public bool PCrLf()
        {
            // Needs two characters left, so a lone trailing CR fails.
            if (Idx + 1 >= Length)
            {
                return false;
            }
            if (Data[Idx] != '\r' || Data[Idx + 1] != '\n')
            {
                return false;
            }
            Idx += 2;
            history.Push(Idx);
            return true;
        }

        protected string PAlpha()
        {
            return PRegex("[A-Za-z]");
        }

        protected string Substring()
        {
            return Data.Substring(Idx);
        }

        /// <summary>
        /// Pops the top position and moves there; right after a P* step the top equals Idx, so the
        /// first call only discards it. For example from 0, PChar moves to 1 and pushes 1; RollBack
        /// pops 1 and stays at 1, and a second RollBack returns to 0.
        /// </summary>
        protected void RollBack()
        {
            if (history.Count == 0)
            {
                return;
            }
            int newIdx = history.Pop();
            Idx = newIdx;
        }

        /// <summary>
        /// Pops i entries and ends at the last one popped; the stack size is checked only once, so
        /// i must not exceed history.Count or Pop throws InvalidOperationException.
        /// </summary>
        protected void RollBack(int i)
        {
            if (i < 1 || history.Count < 1)
            {
                return;
            }
            while (i > 0)
            {
                Idx = history.Pop();
                i--;
            }
        }

        /// <summary>
        /// Calls f until it returns null; f must eventually return null, for example at end of
        /// input, or the loop never ends.
        /// </summary>
        public ArrayList Many(Func<Object> f)
        {
            var lst = new ArrayList();
            bool success = true;
            while (success)
            {
                Object cur = f();
                success = false;
                if (cur != null)
                {
                    lst.Add(cur);
                    success = true;
                }
            }
            return lst;
        }

        public ArrayList ManyNM(int i, int j, Func<Object> f)
        {
            // Collects greedily before checking, so with bounds 1..3 and five matches all five are
            // consumed and then ParseFailed throws.
            var lst = Many(f);
            if (lst.Count < i || lst.Count > j)
            {
                ParseFailed();
            }
            return lst;
        }

        public ArrayList Many1(Func<Object> f)
        {
            return ManyN(1, f);
        }

        public ArrayList ManyN(int n, Func<Object> f)
        {
            var lst = Many(f);
            if (lst.Count < n)
            {
                ParseFailed();
            }
            return lst;
        }

        protected bool EndOfString()
        {
            return Idx >= Length;
        }

        /// <summary>
        /// Consumes everything left and moves Idx to Length.
        /// </summary>
        protected string GetRemains()
        {
            string value = Data.Substring(Idx);
            Idx = Length;
            history.Push(Idx);
            return value;
        }

        protected string GetRemains(int dataLength)
        {
            try
            {
                // If fewer than dataLength characters remain, Substring throws and String.Empty is
                // returned without moving.
                string value = Data.Substring(Idx, dataLength);
                Idx += dataLength;
                history.Push(Idx);
                return value;
            }
            catch (Exception)
            {
            }
            return String.Empty;
        }

        protected string PDigitChar()
        {
            // Callers must ensure Idx < Length, as Data[Idx] is read without a bounds check.
            switch (Data[Idx])
            {
                case '0':
                    Idx += 1;
                    history.Push(Idx); ;
                    return "0";
                case '1':
                    Idx += 1;
                    history.Push(Idx);
                    return "1";
                case '2':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return "2";
                case '3':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return "3";
                case '4':
                    Idx = Idx + 1; ;
                    history.Push(Idx);
                    return "4";
                case '5':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return "5";
                case '6':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return "6";
                case '7':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return "7";
                case '8':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return "8";
                case '9':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return "9";
                default:
                    return null;
            }
        }

        protected int? PDigit()
        {
            // Same as PDigitChar but returns the digit's numeric value; the same Idx < Length
            // precondition applies.
            char c = Data[Idx];
            switch (c)
            {
                case '0':
                    Idx += 1;
                    history.Push(Idx);
                    return 0;
                case '1':
                    Idx += 1;
                    history.Push(Idx);
                    return 1;
                case '2':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return 2;
                case '3':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return 3;
                case '4':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return 4;
                case '5':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return 5;
                case '6':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return 6;
                case '7':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return 7;
                case '8':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return 8;
                case '9':
                    Idx = Idx + 1;
                    history.Push(Idx);
                    return 9;
                default:
                    return null;
            }
        }

        protected string PDigitPlus()
        {
            return PRegex("\\d+");
        }

        /// <summary>
        /// Runs f and on ArgumentException pops history until Idx is back at the start, then
        /// returns null. For example from 3 with history top 3, if f pushes 4 and 5 and throws, the
        /// pops visit 5, 4 and 3 and stop. ParseException and other exceptions propagate.
        /// </summary>
        protected object Try(Func<object> f)
        {
            int startPosition = Idx;
            object parsed;
            try
            {
                parsed = f();
            }
            catch (ArgumentException)
            {
                while ((Idx != startPosition) && (history.Count != 0))
                {
                    RollBack();
                }
                return null;
            }
            return parsed;
        }

        public void ParseFailed()
        {
            // Shows up to 20 characters before Idx, with len clipped to what remains after Idx.
            // For example Idx 30 and Length 50 give begin 10 and len 20, so the first excerpt is
            // characters 10 to 29 and the second 30 to 49.
            int begin = Idx > 20 ? Idx - 20 : 0;
            int len = 40;
            if (Idx + len > Length)
            {
                len = Length - Idx;
            }
            throw new ParseException("Illegal text : \"" + Data.Substring(begin, len) + "\" exactly:\n" + Data.Substring(Idx, len), Data, Idx);
        }

        public StringBuilder ParserHistory
        {
            get
            {
                var parsedAtTheMoment = new StringBuilder();
                // Concatenates the text between consecutive recorded positions; this assumes the
                // positions never decrease, since a smaller one after a larger one gives Substring
                // a negative length.
                var oldestFirst = history.Reverse();
                int previousIdx = 0;
                foreach (int i in oldestFirst)
                {
                    parsedAtTheMoment.Append(Data.Substring(previousIdx, i - previousIdx));
                    previousIdx = i;
                }
                return parsedAtTheMoment;
            }
        }

        /// <summary>
        /// PopIndex restores Idx but leaves history alone, and ThrowIndex discards a save point
        /// once a branch has succeeded; every push needs exactly one of them, as Pop on an empty
        /// stack throws.
        /// </summary>
        public void PushIndex()
        {
            indexStack.Push(Idx);
        }

        public void PopIndex()
        {
            Idx = indexStack.Pop();
        }

        public void ThrowIndex()
        {
            indexStack.Pop();
        }

        /// <summary>
        /// Sets up the same state as Parse without calling ParseFunction, so the P* methods can be
        /// used directly.
        /// </summary>
        public void InitParse(string data)
        {
            Data = data;
            Idx = 0;
            // init
            Data = data;
            Length = Data.Length;
            history.Clear();
            history.Push(0);
            indexStack.Clear();
        }
    }
}

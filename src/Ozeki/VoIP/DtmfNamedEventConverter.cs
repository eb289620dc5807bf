using System;
using VELVENIXCommon.Model.Call;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Provides functionality for converting "signal"  between different formats
    /// </summary>
    public static class DtmfNamedEventConverter
    {
        /// <summary>
        /// Converts an integer value to a DtmfNamedEvents enumeration value.
        /// </summary>
        /// <param name="signal">The integer value to convert.</param>
        /// <returns>The DtmfNamedEvents enumeration value corresponding to the given integer value.</returns>
        public static DtmfNamedEvents FromInt(int signal)
        {
            // Enum.Parse also accepts any number with no named member and returns it unchanged, so
            // FromInt(-1) yields an unnamed value instead of throwing.
            DtmfNamedEvents dtmf = (DtmfNamedEvents)Enum.Parse(typeof(DtmfNamedEvents), signal.ToString());
            return dtmf;
        }

        /// <summary>
        /// Converts a string representation of a DTMF signal to its corresponding integer value.
        /// </summary>
        /// <param name="signal">The string representation of the DTMF signal.</param>
        /// <returns>The integer value corresponding to the DTMF signal. If the string representation is "*", returns 10. If the string representation is "#", returns 11. If the string representation is "A", returns 12. If the string representation is "B", returns 13. If the string representation is "C", returns 14. If the string representation is "D", returns 15. Otherwise, returns the result of parsing the string representation as an integer.</returns>
        public static int SignalFromString(string signal)
        {
            if (signal == "*")
            {
                return 10;
            }
            if (signal == "#")
            {
                return 11;
            }
            if (signal == "A")
            {
                return 12;
            }
            if (signal == "B")
            {
                return 13;
            }
            if (signal == "C")
            {
                return 14;
            }
            if (signal == "D")
            {
                return 15;
            }
            // Digits and any other integer text are returned as parsed, with no range check; text
            // that is not an integer, including null, gives -1.
            return ParseInt(signal);
        }

        /// <summary>
        /// Converts a string representation of a DTMF signal to its corresponding DtmfNamedEvents enum value.
        /// </summary>
        /// <param name="signal">The string representation of the DTMF signal.</param>
        /// <returns>The corresponding DtmfNamedEvents enum value.</returns>
        public static DtmfNamedEvents FromString(string signal)
        {
            if (signal == "*")
            {
                return DtmfNamedEvents.DtmfStar;
            }
            if (signal == "#")
            {
                return DtmfNamedEvents.DtmfHashMark;
            }
            if (signal == "A")
            {
                return DtmfNamedEvents.DtmfA;
            }
            if (signal == "B")
            {
                return DtmfNamedEvents.DtmfB;
            }
            if (signal == "C")
            {
                return DtmfNamedEvents.DtmfC;
            }
            if (signal == "D")
            {
                return DtmfNamedEvents.DtmfD;
            }

            int signalInt = ParseInt(signal);
            return FromInt(signalInt);
        }

        /// <summary>
        /// Parses a string as an integer.
        /// </summary>
        /// <param name="str">The string to parse.</param>
        /// <returns>The parsed integer, or -1 if the string could not be parsed.</returns>
        private static int ParseInt(string str)
        {
            int result;
            if (Int32.TryParse(str, out result))
            {
                return result;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Converts a DTMF named event to its corresponding string representation.
        /// </summary>
        /// <param name="signal">The DTMF named event to convert.</param>
        /// <returns>A string representation of the DTMF named event.</returns>
        public static string DtmfNamedEventsToString(int signal)
        {
            // Uses the same numbering as SignalFromString, 10 to 15 for *, #, A, B, C and D, so
            // the two methods round-trip those symbols.
            switch(signal)
            {
                case 11: return "#";
                case 10: return "*";
                case 12: return "A";
                case 13: return "B";
                case 14: return "C";
                case 15: return "D";
                // Every other value, including digits and out-of-range numbers, is written as its
                // decimal text.
                default: return signal.ToString();
            }
        }

        /// <summary>
        /// Converts a DTMF named event to its corresponding string representation.
        /// </summary>
        /// <param name="signal">The DTMF named event to convert.</param>
        /// <returns>A string representation of the DTMF named event.</returns>
        public static string DtmfNamedEventsToString(DtmfNamedEvents signal)
        {
            return DtmfNamedEventsToString((int)signal);
        }
    }
}

using System;
using System.Runtime.InteropServices.ComTypes;

namespace Ozeki.Media.Video
{
    /// <summary>
    /// Filter information used in the enumerating process.
    /// </summary>
    internal class FilterInfo : IComparable
    {
        /// <summary>
        /// The friendly-name of the filter.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The moniker-string of the filter.
        /// </summary>
        public readonly string MonikerString;

        /// <summary>
        /// Compares a specified value with this instance by name.
        /// </summary>
        /// <param name="value">A filter object.</param>
        /// <returns></returns>
        public int CompareTo(object value)
        {
            // A cast to FilterInfo throws for any other non-null type, so only null reaches the
            // check below and sorts this instance after it. Names are compared with the current
            // culture.
            FilterInfo other = (FilterInfo)value;
            if (other == null) return 1;
            return this.Name.CompareTo(other.Name);
        }
    }
}

/*
 * Internal tuple contract with structural hashing by an external comparer, a size, and text output
 * into a supplied StringBuilder. The two structural interfaces live in Ozeki.Common, so they are
 * separate types from the System.Collections interfaces of the same names.
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki.Common
{
    internal interface IOzTuple
    {
        int GetHashCode(System.Collections.IEqualityComparer comparer);

        string ToString(StringBuilder sb);

        int Size { get; }
    }

    internal interface IStructuralComparable
    {
        int CompareTo(object other, System.Collections.IComparer comparer);
    }

    internal interface IStructuralEquatable
    {
        bool Equals(object other, System.Collections.IEqualityComparer comparer);

        int GetHashCode(System.Collections.IEqualityComparer comparer);
    }

}

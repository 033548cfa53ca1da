/*
 * Orders strings by their UTF-16 code values through string.Compare, so "Z" sorts before "a"
 * unless case is ignored; the mode is fixed when the comparer is built.
 */
using System;
using System.Collections.Generic;

namespace Raltevo.Extensions
{
    /// <summary>
    /// Ordinal string comparison, optionally ignoring case.
    /// </summary>
    public class OrdinalStringComparer : IComparer<string>
    {
        private readonly StringComparison comparison;

        public OrdinalStringComparer() : this(false) { }

        public OrdinalStringComparer(bool ignoreCase)
        {
            comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }

        public int Compare(string x, string y)
        {
            // A null string sorts before any other, and two nulls compare equal.
            return string.Compare(x, y, comparison);
        }
    }
}

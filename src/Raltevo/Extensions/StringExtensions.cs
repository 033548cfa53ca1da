/*
 * Sorts string sequences with LINQ, comparing the keys from keySelector through an
 * OrdinalStringComparer instead of the default string comparer. Ascending and descending versions
 * each come with and without an ignoreCase flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raltevo.Extensions
{
    public static class StringExtensions
    {
        public static IOrderedEnumerable<string> OrderByOrdinal(this IEnumerable<string> strings, Func<string, string> keySelector)
        {
            // A new comparer is built on each call. OrderBy is deferred, so sorting happens only
            // when the result is enumerated.
            return strings.OrderBy(keySelector, new OrdinalStringComparer());
        }

        public static IOrderedEnumerable<string> OrderByOrdinal(this IEnumerable<string> strings, Func<string, string> keySelector, bool ignoreCase)
        {
            // ignoreCase goes straight to the comparer's constructor.
            return strings.OrderBy(keySelector, new OrdinalStringComparer(ignoreCase));
        }

        public static IOrderedEnumerable<string> OrderByOrdinalDescending(this IEnumerable<string> strings, Func<string, string> keySelector)
        {
            // Same comparer as OrderByOrdinal, with the order reversed.
            return strings.OrderByDescending(keySelector, new OrdinalStringComparer());
        }

        public static IOrderedEnumerable<string> OrderByOrdinalDescending(this IEnumerable<string> strings, Func<string, string> keySelector, bool ignoreCase)
        {
            return strings.OrderByDescending(keySelector, new OrdinalStringComparer(ignoreCase));
        }
    }
}

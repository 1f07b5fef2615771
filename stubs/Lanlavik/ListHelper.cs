// Stand-in for the maker's framework class Lanlavik.ListHelper: list comparisons.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik
{
    public static class ListHelper
    {
        /// <summary>True when both sequences (lists of views...) hold the same items, whatever their order (null ones count as
        /// empty).</summary>
        public static bool Compare<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            var firstSet = new HashSet<T>(first ?? Enumerable.Empty<T>());
            return firstSet.SetEquals(second ?? Enumerable.Empty<T>());
        }
    }
}

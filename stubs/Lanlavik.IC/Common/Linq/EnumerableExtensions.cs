// Stand-in for the maker's framework extensions Lanlavik.IC.Common.Linq.EnumerableExtensions.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Common.Linq
{
    public static class EnumerableExtensions
    {
        /// <summary>True when every item equals the first one (true for an empty sequence).</summary>
        public static bool AllEqual<T>(this IEnumerable<T> items)
        {
            return items.AllEqual(EqualityComparer<T>.Default);
        }

        public static bool AllEqual<T>(this IEnumerable<T> items, IEqualityComparer<T> comparer)
        {
            List<T> list = items.ToList();
            return list.Count == 0 || list.All(item => comparer.Equals(item, list[0]));
        }
    }
}

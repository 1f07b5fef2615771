// Stand-in for the maker's framework extension Lanlavik.IC.Common.Linq IndexRange: a run of a list's items, by index.
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Linq
{
    public static class IndexRangeExtensions
    {
        /// <summary>The <paramref name="count"/> items of the list from <paramref name="index"/> on, in order.</summary>
        public static IEnumerable<T> IndexRange<T>(this IList<T> list, int index, int count)
        {
            for (int i = index; i < index + count; i++)
                yield return list[i];
        }
    }
}

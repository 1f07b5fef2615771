// Stand-in for the maker's framework class Lanlavik.IC.Common.Linq.MaxByExtensions: the element of a sequence with the
// greatest key.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Linq
{
    public static class MaxByExtensions
    {
        /// <summary>The first element of greatest key (nulls count as the least keys); the default value for an empty
        /// sequence.</summary>
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            TSource best = default;
            TKey bestKey = default;
            bool first = true;
            foreach (TSource item in source)
            {
                TKey key = keySelector(item);
                if (first || comparer.Compare(key, bestKey) > 0)
                {
                    best = item;
                    bestKey = key;
                    first = false;
                }
            }
            return best;
        }
    }
}

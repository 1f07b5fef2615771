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


        /// <summary>
        /// Pairs the items of both sequences by position, as Key (first) and Value (second), up to the end of the shorter.
        /// Taken over System.Linq's tuple Zip for sequences of texts, the only ones the callers pair.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> Zip(this IEnumerable<string> first, IEnumerable<string> second)
        {
            return Enumerable.Zip(first, second, (a, b) => new KeyValuePair<string, string>(a, b));
        }

        /// <summary>The position of the first item that matches (-1 when none does).</summary>
        public static int FindIndex<T>(this IList<T> items, System.Predicate<T> match)
        {
            for (int index = 0; index < items.Count; index++)
            {
                if (match(items[index]))
                    return index;
            }
            return -1;
        }

        /// <summary>Whether both lists hold the same items in the same order (two missing lists are the same).</summary>
        public static bool Compare<T>(this IList<T> first, IList<T> second)
        {
            if (first == null || second == null)
                return first == null && second == null;
            return first.SequenceEqual(second);
        }

        /// <summary>The items in blocks of the given size, in order (the last block holds what is left).</summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int size)
        {
            return items.Chunk(size);
        }
    }
}

// Stand-in for the maker's framework extensions of Lanlavik.IC.Common.Linq: Yield (a sequence of one item) and Batch
// (a sequence cut in blocks). Every file that calls Yield imports this namespace; Yield is nowhere else, so no call is
// ambiguous.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Linq
{
    public static class YieldExtensions
    {
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>The items in blocks of <paramref name="size"/> (the last one may be shorter), in their order.</summary>
        public static IEnumerable<IReadOnlyList<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (size <= 0)
                throw new ArgumentOutOfRangeException(nameof(size), size, "The size of a block must be positive.");

            List<T> block = new List<T>(size);
            foreach (T item in source)
            {
                block.Add(item);
                if (block.Count == size)
                {
                    yield return block;
                    block = new List<T>(size);
                }
            }

            if (block.Count > 0)
                yield return block;
        }
    }
}

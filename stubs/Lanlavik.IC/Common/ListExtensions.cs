// Stand-in for the maker's framework extensions Lanlavik.IC.Common.ListExtensions.
using System.Collections.Generic;

namespace Lanlavik.IC.Common
{
    public static class ListExtensions
    {
        /// <summary>On a sorted list: the first index in [first, last) whose item is not less than the value (as <see cref="Std.LowerBound"/>).</summary>
        public static int LowerBound<T>(this IList<T> list, T value, int first, int last, IComparer<T> comparer)
        {
            return Std.LowerBound(list, value, first, last, comparer);
        }

        /// <summary>
        /// On a sorted list: moves the first item of each run of equal items to the front, in order, and gives their count
        /// (the items after that count are left as they are).
        /// </summary>
        public static int Unique<T>(this List<T> list)
        {
            if (list.Count == 0)
                return 0;
            var comparer = EqualityComparer<T>.Default;
            int count = 1;
            for (int i = 1; i < list.Count; i++)
            {
                if (!comparer.Equals(list[i], list[count - 1]))
                    list[count++] = list[i];
            }
            return count;
        }

        /// <summary>As <see cref="Unique{T}(List{T})"/>, items compared by the comparer (as <see cref="Std.Unique{T}(IList{T}, IEqualityComparer{T})"/>).</summary>
        public static int Unique<T>(this List<T> list, IEqualityComparer<T> comparer)
        {
            return Std.Unique(list, comparer);
        }
    }
}

// Stand-in for the maker's framework class Lanlavik.IC.Common.Std: algorithms on sorted lists (as the C++ standard library's).
using System.Collections.Generic;

namespace Lanlavik.IC.Common
{
    public static class Std
    {
        /// <summary>Exchanges the two values.</summary>
        public static void Swap<T>(ref T first, ref T second)
        {
            T kept = first;
            first = second;
            second = kept;
        }

        /// <summary>
        /// The first index in [first, last) of the sorted list whose item is not less than the value (last when none is).
        /// </summary>
        public static int LowerBound<T>(IList<T> list, T value, int first, int last, IComparer<T> comparer)
        {
            int count = last - first;
            while (count > 0)
            {
                int step = count / 2;
                int middle = first + step;
                if (comparer.Compare(list[middle], value) < 0)
                {
                    first = middle + 1;
                    count -= step + 1;
                }
                else
                {
                    count = step;
                }
            }
            return first;
        }

        /// <summary>
        /// The first index in [first, last) of the sorted list whose item is greater than the value (last when none is).
        /// </summary>
        public static int UpperBound<T>(IList<T> list, T value, int first, int last, IComparer<T> comparer)
        {
            int count = last - first;
            while (count > 0)
            {
                int step = count / 2;
                int middle = first + step;
                if (comparer.Compare(value, list[middle]) >= 0)
                {
                    first = middle + 1;
                    count -= step + 1;
                }
                else
                {
                    count = step;
                }
            }
            return first;
        }

        /// <summary>
        /// The items in [first, last) of the sorted list equal to the value (between its lower and upper bounds), in order.
        /// </summary>
        public static List<T> EqualRange<T>(IList<T> list, T value, int first, int last, IComparer<T> comparer)
        {
            int lower = LowerBound(list, value, first, last, comparer);
            int upper = UpperBound(list, value, lower, last, comparer);
            var range = new List<T>(upper - lower);
            for (int i = lower; i < upper; i++)
                range.Add(list[i]);
            return range;
        }

        /// <summary>
        /// Moves the first item of each run of equal consecutive items to the front of the list, in order, and returns
        /// how many there are (the items past that index are left as they are).
        /// </summary>
        public static int Unique<T>(IList<T> list)
        {
            return Unique(list, EqualityComparer<T>.Default);
        }

        /// <summary>As <see cref="Unique{T}(IList{T})"/>, items compared by the comparer.</summary>
        public static int Unique<T>(IList<T> list, IEqualityComparer<T> comparer)
        {
            if (list.Count == 0)
                return 0;
            int kept = 0;
            for (int i = 1; i < list.Count; i++)
            {
                if (!comparer.Equals(list[kept], list[i]))
                {
                    kept++;
                    list[kept] = list[i];
                }
            }
            return kept + 1;
        }
    }
}

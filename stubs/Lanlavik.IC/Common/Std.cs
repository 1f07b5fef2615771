// Stand-in for the maker's framework class Lanlavik.IC.Common.Std: algorithms on sorted lists (as the C++ standard library's).
using System.Collections.Generic;

namespace Lanlavik.IC.Common
{
    public static class Std
    {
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
    }
}

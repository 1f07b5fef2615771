// Stand-in for the maker's framework class Lanlavik.EqualsHelper<T>: compares two collections of values as sets (both
// null, or holding the same values whatever their order).
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik
{
    public static class EqualsHelper<T>
    {
        public static bool AreEquals(IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null)
                return first == null && second == null;
            var firstSet = new HashSet<T>(first);
            var secondSet = new HashSet<T>(second);
            return firstSet.SetEquals(secondSet);
        }
    }
}

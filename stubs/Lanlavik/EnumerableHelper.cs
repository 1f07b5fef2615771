// Stand-in for the maker's framework class Lanlavik.Data.EnumerableHelper: tests on sequences.
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data
{
    public static class EnumerableHelper
    {
        /// <summary>True when the sequence is given and holds at least one item.</summary>
        public static bool IsNotNullOrEmpty<T>(IEnumerable<T> source) => source != null && source.Any();

        /// <summary>True when the sequence is null or holds no item.</summary>
        public static bool IsNullOrEmpty<T>(IEnumerable<T> source) => source == null || !source.Any();

        /// <summary>True when the sequence holds no item (a null sequence holds none).</summary>
        public static bool IsEmpty<T>(IEnumerable<T> source) => IsNullOrEmpty(source);
    }
}

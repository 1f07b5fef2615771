// Stand-in for the maker's framework extensions Lanlavik.Data.EnumerableExtensions (IsNullOrEmpty, IsNotEmpty on sequences).
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data
{
    public static class EnumerableExtensions
    {
        /// <summary>True for a null or empty sequence.</summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        /// <summary>True for a sequence holding at least one item (a null sequence is an error).</summary>
        public static bool IsNotEmpty<T>(this IEnumerable<T> source) => source.Any();
    }
}

// Stand-in for the maker's framework extensions Lanlavik.Data.EnumerableExtensions (IsNullOrEmpty, IsNotEmpty, AreEquals on sequences).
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

        /// <summary>True when both sequences are null or hold the same values whatever their order.</summary>
        public static bool AreEquals<T>(this IEnumerable<T> first, IEnumerable<T> second) => EqualsHelper<T>.AreEquals(first, second);
    }
}

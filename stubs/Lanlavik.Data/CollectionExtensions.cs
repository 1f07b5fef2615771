// Stand-in for the maker's framework extensions of Lanlavik.Data on strings and sequences (IsNullOrEmpty, IsNotNullOrEmpty, IsEmpty).
using System.Collections;
using System.Linq;

namespace Lanlavik.Data
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);

        public static bool IsNullOrEmpty(this IEnumerable items) => items == null || !items.Cast<object>().Any();

        public static bool IsNotNullOrEmpty(this IEnumerable items) => !items.IsNullOrEmpty();

        /// <summary>True when the sequence is not null and holds at least one item.</summary>
        public static bool IsNotNullOrEmpty<T>(this System.Collections.Generic.IEnumerable<T> items) => items != null && items.Any();

        public static bool IsEmpty(this IEnumerable items) => !items.Cast<object>().Any();
    }
}

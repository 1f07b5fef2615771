// Stand-in for the maker's framework extensions of Lanlavik.Data on sequences (IsNullOrEmpty, IsNotNullOrEmpty, IsEmpty; a string is a sequence of
// characters, and those on string alone are Lanlavik.NullOrEmptyExtensions').
using System.Collections;
using System.Linq;

namespace Lanlavik.Data
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty(this IEnumerable items) => items == null || !items.Cast<object>().Any();

        public static bool IsNotNullOrEmpty(this IEnumerable items) => !items.IsNullOrEmpty();

        /// <summary>True when the sequence is not null and holds at least one item.</summary>
        public static bool IsNotNullOrEmpty<T>(this System.Collections.Generic.IEnumerable<T> items) => items != null && items.Any();

        public static bool IsEmpty(this IEnumerable items) => !items.Cast<object>().Any();
    }
}

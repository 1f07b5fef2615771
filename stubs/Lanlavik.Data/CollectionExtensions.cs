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

        public static bool IsEmpty(this IEnumerable items) => !items.Cast<object>().Any();
    }
}

// Stand-in for the maker's framework extensions Lanlavik.Data.EnumerableExtensions (IsNullOrEmpty on sequences).
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data
{
    public static class EnumerableExtensions
    {
        /// <summary>True for a null or empty sequence.</summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();
    }
}

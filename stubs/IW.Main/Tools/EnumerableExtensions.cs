// Stand-in for the maker's framework extensions IW.Main.Tools (IsNotNullOrEmpty on a sequence).
using System.Collections.Generic;

namespace IW.Main.Tools
{
    public static class EnumerableExtensions
    {
        /// <summary>True when the collection is not null and holds at least one item.</summary>
        /// <remarks>On collections, so that a file importing this namespace and Lanlavik.Data (whose IsNotNullOrEmpty
        /// takes any sequence) calls this one without ambiguity.</remarks>
        public static bool IsNotNullOrEmpty<T>(this ICollection<T> source) => source != null && source.Count > 0;
    }
}

// Stand-in for the maker's framework extensions IW.Main.Tools (IsNotNullOrEmpty on a sequence).
using System.Collections.Generic;
using System.Linq;

namespace IW.Main.Tools
{
    public static class EnumerableExtensions
    {
        /// <summary>True when the sequence is not null and holds at least one item.</summary>
        public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> source) => source != null && source.Any();
    }
}

// Stand-in for the maker's framework extensions of Lanlavik.Collections: look-ups over sequences.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>The first element matching the predicate, or null when none does.</summary>
        public static T FirstOrNull<T>(this IEnumerable<T> source, Func<T, bool> predicate) where T : class
        {
            return source.FirstOrDefault(predicate);
        }
    }
}

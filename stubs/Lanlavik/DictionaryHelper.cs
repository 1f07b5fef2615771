// Stand-in for the maker's framework class Lanlavik.DictionaryHelper: removes from a dictionary the entries that match a
// condition.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik
{
    public static class DictionaryHelper
    {
        /// <summary>Removes the entries that match; the number removed.</summary>
        public static int RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> match)
        {
            List<TKey> keys = dictionary.Where(match).Select(item => item.Key).ToList();
            foreach (TKey key in keys)
                dictionary.Remove(key);
            return keys.Count;
        }
    }
}

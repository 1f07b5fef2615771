// Stand-in for the maker's framework extension Lanlavik.Data DeepCopy on lists: a new list of copies of the items.
using System.Collections.Generic;

namespace Lanlavik.Data
{
    public static class DeepCopyExtensions
    {
        public static List<T> DeepCopy<T>(this List<T> items)
        {
            var copy = new List<T>();
            CloneableManager.DeepCopy(items, copy);
            return copy;
        }
    }
}

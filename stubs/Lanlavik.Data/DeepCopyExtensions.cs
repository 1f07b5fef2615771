// Stand-in for the maker's framework extension Lanlavik.Data DeepCopy on lists (a new list of copies of the items) and
// on objects (a copy sharing no reference with the object).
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

        public static T DeepCopy<T>(this T item) where T : class
        {
            return CloneableManager.DeepCopy(item);
        }
    }
}

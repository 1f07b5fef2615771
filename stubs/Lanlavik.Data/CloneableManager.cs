// Stand-in for Lanlavik.Data.CloneableManager: deep copies of objects and lists (through a JSON round trip of their public properties).
using System.Collections.Generic;
using System.Text.Json;

namespace Lanlavik.Data
{
    public static class CloneableManager
    {
        /// <summary>Returns a copy of the object sharing no reference with it.</summary>
        public static T DeepCopy<T>(T source)
        {
            if (source == null)
            {
                return default(T);
            }
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source));
        }

        /// <summary>Adds to the destination a deep copy of each item of the source.</summary>
        public static void DeepCopy<T>(IEnumerable<T> source, ICollection<T> destination)
        {
            foreach (T item in source)
            {
                destination.Add(DeepCopy(item));
            }
        }
    }
}

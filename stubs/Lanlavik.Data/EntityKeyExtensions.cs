// Stand-in for the maker's framework extension Lanlavik.Data.EntityKeyExtensions: whether an entity is the one a key names.
using System.Collections.Generic;

namespace Lanlavik.Data
{
    public static class EntityKeyExtensions
    {
        /// <summary>True when the entity has every property of the key (an entity reference's IdEntity) with the key's value.</summary>
        public static bool Match(this Dictionary<string, object> key, object entity)
        {
            if (key == null || key.Count == 0 || entity == null)
                return false;
            foreach (KeyValuePair<string, object> keyValue in key)
            {
                var property = entity.GetType().GetProperty(keyValue.Key);
                if (property == null || !Equals(property.GetValue(entity), keyValue.Value))
                    return false;
            }
            return true;
        }

        /// <summary>Sets a value of the key (the key of the entity a violation is about).</summary>
        public static void AddValue(this Dictionary<string, object> key, string name, object value)
        {
            key[name] = value;
        }
    }
}

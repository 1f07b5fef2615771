// Stand-in for the maker's framework Lanlavik.Data.EntityKey: the key of an entity made of several values (an action
// supply's target: phyto use, crop, target...). Create reads the [Key] properties of the entity given; the values are read
// back by name, and two keys of the same values are equal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanlavik.Data
{
    public class EntityKey : IEquatable<EntityKey>
    {
        private readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        public EntityKey()
        {
        }

        /// <summary>An empty key of an entity of that type, its values given by <see cref="AddValue"/>.</summary>
        public EntityKey(Type entityType)
        {
            EntityType = entityType;
        }

        /// <summary>The key of those values (a business violation's key of the entity it is set on, property name to value).</summary>
        public static implicit operator EntityKey(Dictionary<string, object> keyValues)
        {
            if (keyValues == null)
                return null;
            var key = new EntityKey();
            foreach (var pair in keyValues)
                key.values[pair.Key] = pair.Value;
            return key;
        }

        /// <summary>The type of the entity keyed, when the key was made for one.</summary>
        public Type EntityType { get; }

        /// <summary>Adds the value of the key part of that name (a property of the entity).</summary>
        public void AddValue(string name, object value)
        {
            values[name] = value;
        }

        /// <summary>
        /// Whether the entity is the one keyed: of the key's type (when it has one) and holding the key's values in the
        /// properties they are named after.
        /// </summary>
        public bool Match(object entity)
        {
            if (entity == null || (EntityType != null && !EntityType.IsInstanceOfType(entity)))
                return false;
            if (values.Count == 0)
                return Equals(Create(entity));
            foreach (var pair in values)
            {
                PropertyInfo property = entity.GetType().GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !Equals(property.GetValue(entity), pair.Value))
                    return false;
            }
            return true;
        }

        /// <summary>The key of the entity: the values of its properties marked [Key].</summary>
        public static EntityKey Create<TEntity>(TEntity entity) where TEntity : class
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            var key = new EntityKey();
            foreach (PropertyInfo property in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                                 .Where(p => p.GetCustomAttribute<KeyAttribute>() != null))
            {
                key.values[property.Name] = property.GetValue(entity);
            }
            return key;
        }

        /// <summary>The key value of an entity: its one property marked [Key] (an EntityKey when several are), else its Id.</summary>
        public static object GetKey(object entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            PropertyInfo[] keys = entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                       .Where(p => p.GetCustomAttribute<KeyAttribute>() != null).ToArray();
            if (keys.Length > 1)
                return Create(entity);
            PropertyInfo key = keys.Length == 1 ? keys[0] : entity.GetType().GetProperty("Id");
            if (key == null)
                throw new NotSupportedException(entity.GetType().FullName + " has no key.");
            return key.GetValue(entity);
        }

        /// <summary>The key value of an entity as the usage asks it (read or written: both are its [Key] values, see
        /// GetKey).</summary>
        public static object GetKey(object entity, KeyUsage keyUsage)
        {
            return GetKey(entity);
        }

        /// <summary>The value of the key part of that name.</summary>
        public object this[string name]
        {
            get { return values[name]; }
        }

        public bool Equals(EntityKey other)
        {
            return other != null && values.Count == other.values.Count
                && values.All(pair => other.values.TryGetValue(pair.Key, out object value) && Equals(pair.Value, value));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EntityKey);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var pair in values)
            {
                hash.Add(pair.Key);
                hash.Add(pair.Value);
            }
            return hash.ToHashCode();
        }
    }
}

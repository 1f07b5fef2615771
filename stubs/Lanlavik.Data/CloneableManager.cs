// Stand-in for Lanlavik.Data.CloneableManager: deep copies of objects and lists (through a JSON round trip of their public properties).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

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

        /// <summary>
        /// Returns a copy of the object sharing no reference with it, in which the properties the filter refuses (false) are
        /// left at their default (not copied), at any depth.
        /// </summary>
        public static T DeepCopy<T>(T source, Func<CloneableProperty, bool> propertyFilter)
        {
            if (source == null)
            {
                return default(T);
            }
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(typeInfo =>
            {
                foreach (JsonPropertyInfo property in typeInfo.Properties)
                {
                    if (!propertyFilter(new CloneableProperty(typeInfo.Type, property.Name)))
                    {
                        property.ShouldSerialize = (holder, value) => false;
                    }
                }
            });
            var options = new JsonSerializerOptions { TypeInfoResolver = resolver };
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source, options), options);
        }

        /// <summary>
        /// Gives the destination a deep copy of the source's public properties (a destination list gets a deep copy of each
        /// item of the source added, as the list form does).
        /// </summary>
        public static void DeepCopy<T>(T source, T destination) where T : class
        {
            if (source == null || destination == null)
            {
                return;
            }
            if (source is IEnumerable items && destination is IList list)
            {
                foreach (object item in items)
                {
                    list.Add(item == null ? null : JsonSerializer.Deserialize(JsonSerializer.Serialize(item, item.GetType()), item.GetType()));
                }
                return;
            }
            object copy = JsonSerializer.Deserialize(JsonSerializer.Serialize(source, source.GetType()), source.GetType());
            foreach (PropertyInfo property in destination.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo sourceProperty = copy.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (property.CanWrite && property.GetIndexParameters().Length == 0 && sourceProperty != null && sourceProperty.CanRead
                    && sourceProperty.GetIndexParameters().Length == 0 && property.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    property.SetValue(destination, sourceProperty.GetValue(copy));
                }
            }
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

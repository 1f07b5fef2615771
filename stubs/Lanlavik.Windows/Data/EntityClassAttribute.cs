// Stand-in for the maker's framework attribute Lanlavik.Windows.Data.EntityClassAttribute: the entity class a view class
// shows.
using System;

namespace Lanlavik.Windows.Data
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class EntityClassAttribute : Attribute
    {
        public EntityClassAttribute(Type entityType)
        {
            EntityType = entityType;
        }

        public Type EntityType { get; }
    }
}

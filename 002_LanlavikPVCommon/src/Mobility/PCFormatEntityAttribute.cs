using System;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Set on a <see cref="PCFormatNode"/> member: the entity type (and its list's name) that holds the node's data
    /// for one <see cref="Mobility.EntityKind"/>; a node takes one per kind.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class PCFormatEntityAttribute : Attribute
    {
        public PCFormatEntityAttribute(EntityKind entityKind, Type attributeType, string listName)
        {
            EntityKind = entityKind;
            AttributeType = attributeType;
            ListName = listName;
        }

        public EntityKind EntityKind { get; }

        /// <summary>The entity type of the node.</summary>
        public Type AttributeType { get; }

        /// <summary>Name of the list of those entities.</summary>
        public string ListName { get; }
    }
}

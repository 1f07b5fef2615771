using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Set on a member of a PC format concept's property enum: the path of the entity property that holds it
    /// for one <see cref="Mobility.EntityKind"/>, and the type its text converts to; a member takes one per kind.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class PCFormatEntityPropertyAttribute : Attribute
    {
        public PCFormatEntityPropertyAttribute(EntityKind entityKind, string propertyPath, CSharpType cSharpType)
        {
            EntityKind = entityKind;
            PropertyPath = propertyPath;
            CSharpType = cSharpType;
        }

        public EntityKind EntityKind { get; }

        /// <summary>Dotted path of the property in the entity (e.g. "PlotDescription.Name").</summary>
        public string PropertyPath { get; }

        public CSharpType CSharpType { get; }
    }
}

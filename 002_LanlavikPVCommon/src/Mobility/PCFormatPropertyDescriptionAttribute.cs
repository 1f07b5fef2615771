using System;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Set on a member of a PC format concept's property enum: what the property is (see <see cref="PCFormatPropertyKind"/>).</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class PCFormatPropertyDescriptionAttribute : Attribute
    {
        public PCFormatPropertyDescriptionAttribute(PCFormatPropertyKind pcFormatPropertyKinds)
        {
            PCFormatPropertyKinds = pcFormatPropertyKinds;
        }

        public PCFormatPropertyKind PCFormatPropertyKinds { get; }
    }
}

using System;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Set on a <see cref="PCFormatNode"/> member: the type listing the node's properties (an enum whose members
    /// carry <see cref="PCFormatEntityPropertyAttribute"/> and <see cref="PCFormatPropertyDescriptionAttribute"/>).</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class PCFormatNodePropertyAttribute : Attribute
    {
        public PCFormatNodePropertyAttribute(Type attributeType)
        {
            AttributeType = attributeType;
        }

        public Type AttributeType { get; }
    }
}

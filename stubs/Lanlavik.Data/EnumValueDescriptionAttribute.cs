// Stand-in for the maker's framework attribute Lanlavik.Data.EnumValueDescriptionAttribute: the resource key and the stored (data) value of an enum member.
using System;
using System.Globalization;

namespace Lanlavik.Data
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumValueDescriptionAttribute : Attribute
    {
        public EnumValueDescriptionAttribute(string resourceKey, object dataValue)
        {
            ResourceKey = resourceKey;
            DataValue = Convert.ToString(dataValue, CultureInfo.InvariantCulture);
        }

        public string ResourceKey { get; }

        /// <summary>The value stored for the member, as text.</summary>
        public string DataValue { get; }
    }
}

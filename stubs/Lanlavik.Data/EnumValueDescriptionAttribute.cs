// Stand-in for the maker's framework attribute Lanlavik.Data.EnumValueDescriptionAttribute: the resource key and the stored (data) value of an enum member.
using System;
using System.Globalization;

namespace Lanlavik.Data
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumValueDescriptionAttribute : Attribute
    {
        /// <summary>A member with its resource key only: it is stored as its number.</summary>
        public EnumValueDescriptionAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        /// <summary>A member with its resource key, read from the given resources: it is stored as its number.</summary>
        public EnumValueDescriptionAttribute(string resourceKey, Lanlavik.Resources.ResourcesSource resourcesSource)
        {
            ResourceKey = resourceKey;
            ResourcesSource = resourcesSource;
        }

        public EnumValueDescriptionAttribute(string resourceKey, object dataValue)
        {
            ResourceKey = resourceKey;
            DataValue = Convert.ToString(dataValue, CultureInfo.InvariantCulture);
        }

        public string ResourceKey { get; }

        /// <summary>The resources the key is read from.</summary>
        public Lanlavik.Resources.ResourcesSource ResourcesSource { get; }

        /// <summary>The value stored for the member, as text (null when it is stored as its number).</summary>
        public string DataValue { get; }
    }
}

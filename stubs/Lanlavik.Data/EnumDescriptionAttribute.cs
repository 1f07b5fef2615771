// Stand-in for the maker's framework attribute Lanlavik.Data.EnumDescriptionAttribute: the resource prefix of an enum's labels.
using System;

namespace Lanlavik.Data
{
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class EnumDescriptionAttribute : Attribute
    {
        public EnumDescriptionAttribute(string resourcePrefix)
        {
            ResourcePrefix = resourcePrefix;
        }

        public string ResourcePrefix { get; }
    }
}

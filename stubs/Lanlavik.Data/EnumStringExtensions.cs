// Stand-in for the maker's framework extension Lanlavik.Data.EnumStringExtensions.GetValueOfEnum: the enum member of a data value.
using System;

namespace Lanlavik.Data
{
    public static class EnumStringExtensions
    {
        public static TEnum GetValueOfEnum<TEnum>(this string dataValue) where TEnum : struct, Enum
        {
            return EnumHelper.GetValueOfEnum<TEnum>(dataValue);
        }

        /// <summary>The enum member of a data value stored as a number.</summary>
        public static TEnum GetValueOfEnum<TEnum>(this int dataValue) where TEnum : struct, Enum
        {
            return EnumHelper.GetValueOfEnum<TEnum>(dataValue);
        }
    }
}

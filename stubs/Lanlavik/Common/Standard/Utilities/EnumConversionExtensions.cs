// Stand-in for the maker's framework extensions Lanlavik.Common.Standard.Utilities.EnumConversionExtensions: an enum
// member as its number in another integer type.
using System;
using System.Globalization;

namespace Lanlavik.Common.Standard.Utilities
{
    public static class EnumConversionExtensions
    {
        public static short ConvertToShort(this Enum value)
        {
            return Convert.ToInt16(value, CultureInfo.InvariantCulture);
        }
    }
}

// Stand-in for the maker's framework extension Lanlavik.Data.EnumIntExtensions.ToInt: the number of an enum member.
using System;
using System.Globalization;

namespace Lanlavik.Data
{
    public static class EnumIntExtensions
    {
        public static int ToInt(this Enum value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}

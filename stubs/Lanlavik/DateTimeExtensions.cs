// Stand-in for the maker's framework extensions of DateTime in namespace Lanlavik: comparisons of two instants.
using System;

namespace Lanlavik
{
    public static class DateTimeExtensions
    {
        public static bool IsLessThanOrEqualTo(this DateTime value, DateTime other)
        {
            return value <= other;
        }
    }
}

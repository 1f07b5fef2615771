// Stand-in for the maker's framework extension methods IsNullOrEmpty / IsNotNullOrEmpty on Guid and string.
using System;

namespace Lanlavik
{
    public static class NullOrEmptyExtensions
    {
        public static bool IsNullOrEmpty(this Guid? value) => !value.HasValue || value.Value == Guid.Empty;

        public static bool IsNullOrEmpty(this Guid value) => value == Guid.Empty;

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);
    }
}

// Stand-in for the maker's framework extension methods IsNullOrEmpty / IsNotNullOrEmpty on string (the Guid ones are GuidHelper's).
using System;

namespace Lanlavik
{
    public static class NullOrEmptyExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);
    }
}

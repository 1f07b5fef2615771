// Stand-in for the maker's framework class Lanlavik.GuidHelper (not served by any registry).
using System;

namespace Lanlavik
{
    public static class GuidHelper
    {
        public static bool IsNullOrEmpty(this Guid value) => value == Guid.Empty;

        public static bool IsNullOrEmpty(this Guid? value) => !value.HasValue || value.Value == Guid.Empty;

        public static bool IsNotNullOrEmpty(this Guid? value) => !IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(this Guid value) => !IsNullOrEmpty(value);

        public static bool IsEqual(this Guid first, Guid second) => first == second;

        public static bool IsEqual(this Guid? first, Guid? second) => Nullable.Equals(first, second);

        public static bool IsEqual(this Guid first, Guid? second) => Nullable.Equals(first, second);
    }
}

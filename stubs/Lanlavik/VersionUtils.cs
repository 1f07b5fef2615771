// Stand-in for the maker's framework class Lanlavik.VersionUtils: compares versions.
using System;

namespace Lanlavik
{
    public static class VersionUtils
    {
        /// <summary>Less than 0 when first is older than second, 0 when equal, more than 0 when newer.</summary>
        public static int Compare(Version first, Version second)
        {
            if (first == null)
                return second == null ? 0 : -1;

            return first.CompareTo(second);
        }

        /// <summary>Reads a version ("1.2.3.4"); false when the text is none.</summary>
        public static bool TryParse(string text, out Version version)
        {
            return Version.TryParse(text, out version);
        }

        /// <summary>Whether both are the same version (both null included).</summary>
        public static bool IsEquals(Version first, Version second)
        {
            return Compare(first, second) == 0;
        }
    }
}

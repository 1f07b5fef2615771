// Stand-in for the maker's framework class Lanlavik.StringHelper.
namespace Lanlavik
{
    public static class StringHelper
    {
        public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);

        /// <summary>True when both texts are the same but for case (two nulls are the same).</summary>
        public static bool EqualsIgnoreCase(this string value, string other) => string.Equals(value, other, System.StringComparison.OrdinalIgnoreCase);
    }
}

// Stand-in for the maker's framework extensions Lanlavik.Data.StringExtensions (IsNotNullOrEmpty on strings).
namespace Lanlavik.Data
{
    public static class StringExtensions
    {
        /// <summary>True for a string that is neither null nor empty.</summary>
        public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);
    }
}

// Stand-in for the maker's framework class Lanlavik.StringHelper.
namespace Lanlavik
{
    public static class StringHelper
    {
        public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);
    }
}

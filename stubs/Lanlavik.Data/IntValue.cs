// Stand-in for the maker's framework class Lanlavik.Data.IntValue: the values of a yes/no flag stored as a number (the
// settings' short flags: 1 for yes).
namespace Lanlavik.Data
{
    public static class IntValue
    {
        /// <summary>Yes (true).</summary>
        public const short t = 1;
    }
}

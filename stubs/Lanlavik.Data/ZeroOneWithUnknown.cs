// Stand-in for the maker's framework enum Lanlavik.Data.ZeroOneWithUnknown: a yes/no value stored as 0 or 1.
namespace Lanlavik.Data
{
    public enum ZeroOneWithUnknown
    {
        No = 0
    }
}

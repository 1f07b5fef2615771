// Stand-in for the maker's framework enum Lanlavik.Data.YesNoType: a yes/no value stored as a number.
namespace Lanlavik.Data
{
    public enum YesNoType
    {
        Yes = 1
    }
}

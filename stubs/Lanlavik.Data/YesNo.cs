// Stand-in for the maker's framework enum Lanlavik.Data.YesNo: a flag stored as a number (0 no, 1 yes).
namespace Lanlavik.Data
{
    public enum YesNo
    {
        No = 0,
        Yes = 1
    }
}

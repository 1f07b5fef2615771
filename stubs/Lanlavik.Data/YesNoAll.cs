// Stand-in for the maker's framework enum Lanlavik.Data.YesNoAll: a yes/no filter value (no: 0).
namespace Lanlavik.Data
{
    public enum YesNoAll
    {
        No = 0
    }
}

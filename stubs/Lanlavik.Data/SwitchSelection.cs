// Stand-in for the maker's framework enum Lanlavik.Data.SwitchSelection: the choice of a yes/no switch, stored as a number (yes: 1).
namespace Lanlavik.Data
{
    public enum SwitchSelection
    {
        Yes = 1
    }
}

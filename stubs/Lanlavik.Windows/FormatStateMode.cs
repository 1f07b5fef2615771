// Stand-in for the maker's framework enum Lanlavik.Windows.FormatStateMode: how an element's saved layout is taken: not
// at all, as a copy of the element's own (Clone), or as its icon state (Icone).
namespace Lanlavik.Windows
{
    public enum FormatStateMode
    {
        None = 0,
        Clone = 1,
        Icone = 2
    }
}

// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.LookupSelectionMode (assembly IW.Windows): whether a
// lookup takes one value or several (the screens name each under two or three spellings).
namespace Lanlavik.Windows.Controls
{
    public enum LookupSelectionMode
    {
        Single = 0,
        Multiple = 1,

        SingleSelect = Single,
        SingleSelection = Single,
        MultiSelect = Multiple
    }
}

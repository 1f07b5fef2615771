// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.SearchOperatorType (assembly IW.Windows): how a search
// box compares the text typed with a row's values (case ignored).
namespace Lanlavik.Windows.Controls
{
    public enum SearchOperatorType
    {
        Contains = 0,
        StartsWith = 1,
        Equals = 2
    }
}

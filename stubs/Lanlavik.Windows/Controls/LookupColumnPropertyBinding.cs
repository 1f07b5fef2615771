// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.LookupColumnPropertyBinding (assembly IW.Windows):
// which value of the lookup of a column its data link is bound to, the item chosen or its id.
namespace Lanlavik.Windows.Controls
{
    public enum LookupColumnPropertyBinding
    {
        SelectedItem,
        SelectedId
    }
}

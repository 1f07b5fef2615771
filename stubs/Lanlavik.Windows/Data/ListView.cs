// Stand-in for the maker's framework class Lanlavik.Windows.Data.ListView<TView>: the views of a list property of a view
// (see ListViewBase).
namespace Lanlavik.Windows.Data
{
    public class ListView<TView> : ListViewBase<TView>
    {
    }
}

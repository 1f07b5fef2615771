// Stand-in for the maker's framework interface Lanlavik.Windows.Data.IListView: a list of views, whatever their type, with
// its selected items.
using System.Collections;

namespace Lanlavik.Windows.Data
{
    public interface IListView : IEnumerable
    {
        IList SelectedItems { get; }
    }
}

// Stand-in for the maker's framework interface Lanlavik.Windows.Data.IListView: a list of views, whatever their type, with
// its selected items and its sorts, held by a view (its owner) of a module.
using System.Collections;

namespace Lanlavik.Windows.Data
{
    public interface IListView : IEnumerable
    {
        IList SelectedItems { get; }

        /// <summary>The sorts the items are shown in.</summary>
        System.ComponentModel.SortDescriptionCollection SortDescriptions { get; }

        /// <summary>The view whose property the list is.</summary>
        object Owner { get; }

        /// <summary>The module the list belongs to.</summary>
        Internal.IUIModule Module { get; }
    }
}

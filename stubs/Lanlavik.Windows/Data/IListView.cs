// Stand-in for the maker's framework interface Lanlavik.Windows.Data.IListView: the views of a list, held by a view (their
// owner).
namespace Lanlavik.Windows.Data
{
    public interface IListView
    {
        /// <summary>The view whose property the list is.</summary>
        object Owner { get; }
    }
}

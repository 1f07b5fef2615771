// Stand-in for the maker's framework interface Lanlavik.Data.IListViewBase: a list of views that adds a new item (its entity
// new, its edit begun as an addition) and gives it.
namespace Lanlavik.Data
{
    public interface IListViewBase
    {
        object Add();
    }
}

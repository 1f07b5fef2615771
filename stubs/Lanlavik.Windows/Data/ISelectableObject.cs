// Stand-in for the maker's framework interface Lanlavik.Windows.Data.ISelectableObject: an item a list can select (the
// views of EntityViewBase<TEntity> are).
namespace Lanlavik.Windows.Data
{
    public interface ISelectableObject
    {
        bool IsSelected { get; set; }
    }
}

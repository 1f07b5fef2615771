// Stand-in for the maker's framework interface Lanlavik.Windows.Data.IEntityView: a view of an entity (a view or a module),
// as a view knows the view it belongs to (its ParentView).
namespace Lanlavik.Windows.Data
{
    public interface IEntityView
    {
    }
}

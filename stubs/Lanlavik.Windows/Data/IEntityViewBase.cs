// Stand-in for the maker's framework interface Lanlavik.Windows.Data.IEntityViewBase: a view of an entity, whatever its
// entity type (EntityViewBase<TEntity> implements it).
namespace Lanlavik.Windows.Data
{
    public interface IEntityViewBase
    {
    }
}

// Stand-in for the maker's framework class Lanlavik.Windows.Data.ItemOfEntity<TEntity>: the item an item module shows, the
// view of its one entity; modules name it to declare their properties and commands.
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data
{
    public abstract class ItemOfEntity<TEntity> : ViewBase<TEntity> where TEntity : class
    {
    }
}

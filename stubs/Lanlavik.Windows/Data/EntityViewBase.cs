// Stand-in for the maker's framework class Lanlavik.Windows.Data.EntityViewBase<TEntity>: the base of the generated views
// of the product's entities (see ViewBase for what a view does).
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data
{
    public class EntityViewBase<TEntity> : ViewBase<TEntity>, IEntityViewBase, ISelectableObject where TEntity : class
    {
    }
}

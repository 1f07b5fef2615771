using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>
    /// The view of an entity a lookup list shows (a row of the list): its properties are read from and written to the
    /// entity, as for any entity view; whether the row is ticked in a pick list is the view's own value.
    /// </summary>
    public class LookupEntityView<TEntity> : EntityViewBase<TEntity> where TEntity : class
    {
        /// <summary>Whether the row is ticked in a pick list (kept by the view, not by the entity).</summary>
        public static readonly ViewValueProperty<TEntity, EntityViewBase<TEntity>, bool> IsSelectedProperty =
            new ViewValueProperty<TEntity, EntityViewBase<TEntity>, bool>("IsSelected");
    }
}

// Stand-in for the maker's framework class Lanlavik.Windows.Data.EntityViewBase<TEntity>: the base of the generated views
// of the product's entities (see ViewBase for what a view does). Its selection is a view property, whose Changed event
// tells of every view of the entity type being selected or unselected.
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Data
{
    public class EntityViewBase<TEntity> : ViewBase<TEntity>, IEntityViewBase, ISelectableObject where TEntity : class
    {
        /// <summary>Whether the view is selected (in its list, on the map).</summary>
        public static readonly ViewValueProperty<TEntity, EntityViewBase<TEntity>, bool> IsSelectedProperty =
            new ViewValueProperty<TEntity, EntityViewBase<TEntity>, bool>("IsSelected");

        public override bool IsSelected
        {
            get { return GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
    }
}

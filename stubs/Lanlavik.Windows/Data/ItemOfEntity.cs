// Stand-in for the maker's framework class Lanlavik.Windows.Data.ItemOfEntity<TEntity>: what an item module shows, its one
// entity (CurrentItem), as ListOfEntities<TEntity> is what a list module shows; the item modules' views rest on it (their
// properties' entity is ItemOfEntity<TEntity>). It is a view of itself, so that the property and command descriptors the
// modules name through it (ItemOfEntity<TEntity>.ViewValueProperty<...>) are those of their views.
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data
{
    public class ItemOfEntity<TEntity> : ViewBase<ItemOfEntity<TEntity>> where TEntity : class
    {
        public ItemOfEntity()
        {
        }

        public ItemOfEntity(TEntity currentItem)
        {
            CurrentItem = currentItem;
        }

        public TEntity CurrentItem { get; set; }
    }
}

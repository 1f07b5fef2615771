// Stand-in for the maker's framework class Lanlavik.Windows.Data.ItemOfEntity<TEntity>: what an item module shows, its
// one entity (CurrentItem), as ListOfEntities<TEntity> is what a list module shows.
namespace Lanlavik.Windows.Data
{
    public class ItemOfEntity<TEntity> where TEntity : class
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

// Stand-in for the maker's framework class Lanlavik.Windows.Data.AdapterFactory: makes the adapter (the item view) of an
// entity for a list of views of a module, as the list's own list property makes its views (module, owner, parent); the
// view is not added to the list.
using Lanlavik.Data;

namespace Lanlavik.Windows.Data
{
    public class AdapterFactory
    {
        /// <summary>The view of the entity for that list (null when the list makes no view of an entity).</summary>
        public IEditableAdapter GetAdapter<TView>(object entity, ListView<TView> list)
        {
            if (list?.ViewFactory == null)
                return null;
            return list.ViewFactory(entity) as IEditableAdapter;
        }
    }
}

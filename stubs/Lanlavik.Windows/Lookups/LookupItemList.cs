// Stand-in for the maker's framework's list of the entities a lookup module loaded (Lanlavik.Windows.Lookups): the
// entities, and the one current in the list (none until the list is moved to one).
using System.Collections.Generic;

namespace Lanlavik.Windows.Lookups
{
    public class LookupItemList<TEntity> : List<TEntity>
    {
        public LookupItemList(IEnumerable<TEntity> entities) : base(entities)
        {
            CurrentPosition = -1;
        }

        /// <summary>The position of the current entity (-1 when none is).</summary>
        public int CurrentPosition { get; private set; }

        /// <summary>The current entity (the default value when none is).</summary>
        public TEntity CurrentItem => CurrentPosition >= 0 && CurrentPosition < Count ? this[CurrentPosition] : default(TEntity);

        /// <summary>Makes the first entity the current one; false when the list is empty.</summary>
        public bool MoveCurrentToFirst()
        {
            CurrentPosition = Count > 0 ? 0 : -1;
            return Count > 0;
        }
    }

    /// <summary>The list of the entities of a lookup module, as a property of the module kind: Created is raised each time
    /// a module of the kind makes it (loads its entities).</summary>
    public class LookupItemsProperty<TEntityView>
    {
        public event System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.ListPropertyEventArgs<TEntityView>> Created;

        internal void RaiseCreated(object module)
        {
            Created?.Invoke(module, new Lanlavik.Windows.Data.PropertyDescription.ListPropertyEventArgs<TEntityView>(module, null));
        }
    }
}

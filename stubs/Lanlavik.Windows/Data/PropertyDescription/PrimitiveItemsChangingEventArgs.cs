// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.PrimitiveItemsChangingEventArgs<T>:
// a list of values of a view is about to be replaced; CancelItems keeps the current one.
using System;
using System.Collections.Generic;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class PrimitiveItemsChangingEventArgs<T> : EventArgs
    {
        public PrimitiveItemsChangingEventArgs(UpdatableObjectBase entityView, IList<T> currentItems, IList<T> proposedItems)
        {
            EntityView = entityView;
            CurrentItems = currentItems;
            ProposedItems = proposedItems;
        }

        public UpdatableObjectBase EntityView { get; }

        public IList<T> CurrentItems { get; }

        public IList<T> ProposedItems { get; set; }

        public bool CancelItems { get; set; }
    }
}

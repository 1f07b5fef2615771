// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.PrimitiveItemsChangedEventArgs<T>:
// a list of values of a view was replaced.
using System;
using System.Collections.Generic;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class PrimitiveItemsChangedEventArgs<T> : EventArgs
    {
        public PrimitiveItemsChangedEventArgs(UpdatableObjectBase entityView, IList<T> oldItems, IList<T> currentItems)
        {
            EntityView = entityView;
            OldItems = oldItems;
            CurrentItems = currentItems;
        }

        public UpdatableObjectBase EntityView { get; }

        public IList<T> OldItems { get; }

        public IList<T> CurrentItems { get; }
    }
}

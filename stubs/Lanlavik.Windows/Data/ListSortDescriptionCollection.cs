// Stand-in for the maker's framework sort collection of Lanlavik.Windows.Data's list views: the WPF sort descriptions,
// whose change the modules follow (CollectionChanged, public here) and search (FindIndex).
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Lanlavik.Windows.Data
{
    public class ListSortDescriptionCollection : SortDescriptionCollection
    {
        /// <summary>Raised when a sort is added, removed or replaced.</summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { ((INotifyCollectionChanged)this).CollectionChanged += value; }
            remove { ((INotifyCollectionChanged)this).CollectionChanged -= value; }
        }

        /// <summary>The index of the first sort that matches, or -1.</summary>
        public int FindIndex(Predicate<SortDescription> match)
        {
            for (int i = 0; i < Count; i++)
            {
                if (match(this[i]))
                    return i;
            }
            return -1;
        }
    }
}

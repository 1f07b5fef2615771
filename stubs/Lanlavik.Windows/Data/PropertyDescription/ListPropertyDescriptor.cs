// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ListPropertyDescriptor<TEntity, TView,
// TItemEntity, TItemView, TListView>: a view property holding a list of entities shown as a list view of item views; the
// events of its list (made, items added, deleted, current item changed, sort and grouping changed) and the entities removed
// from a list view of it. Its list view is the value the view gives (a ReadOnlyPropertyDescriptor, loaded when shown).
using System;
using System.Collections.Generic;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public abstract class ListPropertyDescriptor<TEntity, TView, TItemEntity, TItemView, TListView> : ReadOnlyPropertyDescriptor<TEntity, TView, TListView>
        where TEntity : class where TItemEntity : class
    {
        protected ListPropertyDescriptor(string name) : base(name)
        {
        }

        public abstract event EventHandler<ListPropertyEventArgs<TItemView>> Created;

        public abstract event EventHandler<PreviewAddItemEventArgs<TItemView>> PreviewAddItem;

        public abstract event EventHandler<AddItemEventArgs<TItemView>> AddItem;

        public abstract event EventHandler<PreviewDeleteItemsEventArgs<TItemView>> PreviewDeleteItems;

        public abstract event EventHandler<DeleteRequestMessageEventArgs<TItemView>> DeleteRequestMessage;

        public abstract event EventHandler<DeleteItemsEventArgs<TItemView>> DeleteItems;

        public abstract event EventHandler<PreviewCurrentItemChangeEventArgs<TItemView>> PreviewCurrentItemChange;

        public abstract event EventHandler<CurrentItemChangeEventArgs<TItemView>> CurrentItemChange;

        public abstract event EventHandler<NotifyCollectionChangedEventArgs<TItemView>> SortDescriptionsChanged;

        public abstract event EventHandler<NotifyCollectionChangedEventArgs<TItemView>> GroupDescriptionsChanged;

        /// <summary>The entities removed from that list view (of this property) since it was made.</summary>
        public abstract IList<TItemEntity> GetRemovedItems(TListView listView);
    }
}

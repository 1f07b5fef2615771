// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityListProperty<TEntity, TView, TItemEntity, TItemView>:
// an entity property holding a list of entities, shown as a list of item views (made on first read). Items added to or
// removed from the list view are added to or removed from the entity's list (removed ones are remembered); deleting
// through Delete asks PreviewDeleteItems and the DeleteRequestMessage confirmation first; the current item's changes
// raise PreviewCurrentItemChange and CurrentItemChange; a change of its sort or grouping raises SortDescriptionsChanged or
// GroupDescriptionsChanged.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityListProperty<TEntity, TView, TItemEntity, TItemView> : ListPropertyDescriptor<TEntity, TView, TItemEntity, TItemView, ListView<TItemView>>,
        IInputPropertyDescriptor<ListView<TItemView>>
        where TEntity : class where TItemEntity : class
    {
        private readonly string _removedKey;
        private readonly ConditionalWeakTable<ListView<TItemView>, List<TItemEntity>> _removedByList = new ConditionalWeakTable<ListView<TItemView>, List<TItemEntity>>();

        public EntityListProperty(string name) : base(name)
        {
            _removedKey = name + "#removed";
        }

        public override event EventHandler<ListPropertyEventArgs<TItemView>> Created;

        public override event EventHandler<PreviewAddItemEventArgs<TItemView>> PreviewAddItem;

        public override event EventHandler<AddItemEventArgs<TItemView>> AddItem;

        public override event EventHandler<PreviewDeleteItemsEventArgs<TItemView>> PreviewDeleteItems;

        public override event EventHandler<DeleteRequestMessageEventArgs<TItemView>> DeleteRequestMessage;

        public override event EventHandler<DeleteItemsEventArgs<TItemView>> DeleteItems;

        public override event EventHandler<PreviewCurrentItemChangeEventArgs<TItemView>> PreviewCurrentItemChange;

        public override event EventHandler<CurrentItemChangeEventArgs<TItemView>> CurrentItemChange;

        public override event EventHandler<NotifyCollectionChangedEventArgs<TItemView>> SortDescriptionsChanged;

        public override event EventHandler<NotifyCollectionChangedEventArgs<TItemView>> GroupDescriptionsChanged;

        /// <summary>Raised before a new item is inserted at a position of the list (<see cref="ListView{TView}.Insert(int)"/>); Handled stops it.</summary>
        public event EventHandler<PreviewInsertItemEventArgs<TItemView>> PreviewInsertItem;

        /// <summary>Raised once a new item was inserted at a position of the list.</summary>
        public event EventHandler<InsertItemEventArgs<TItemView>> InsertItem;

        /// <summary>Raised for each item the list shows, whose handlers may hide it (Accept false).</summary>
        public event EventHandler<PreviewFilterEventArgs<TItemView>> PreviewFilter;

        private PropertyInfo EntityProperty(object entity) =>
            entity.GetType().GetProperty(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new MissingMemberException(entity.GetType().FullName, Name);

        /// <summary>The entity's list: its property of that name, or the entity itself when it is the list (a list
        /// module's entities).</summary>
        private IList<TItemEntity> GetList(object entity) =>
            entity is IList<TItemEntity> itself && entity.GetType().GetProperty(Name) == null ? itself : (IList<TItemEntity>)EntityProperty(entity).GetValue(entity);

        private void SetList(object entity, IList<TItemEntity> entities)
        {
            if (entity is IList<TItemEntity> itself && entity.GetType().GetProperty(Name) == null)
            {
                if (!ReferenceEquals(itself, entities))
                {
                    itself.Clear();
                    foreach (TItemEntity item in entities)
                        itself.Add(item);
                }
            }
            else
            {
                EntityProperty(entity).SetValue(entity, entities);
            }
        }

        public ListView<TItemView> GetValue(IView view)
        {
            if (view.ViewValues.TryGetValue(Name, out object cached))
                return (ListView<TItemView>)cached;
            object entity = view.UpdatingEntityObject;
            if (entity == null)
                return null;
            return Build(view, GetList(entity));
        }

        object IPropertyDescriptor.GetValue(object view) => GetValue((IView)view);

        /// <summary>Gives the view's entity the list (when one is given) and makes its list view again.</summary>
        public ListView<TItemView> CreateViewFromEntity(TView view, IList<TItemEntity> entities)
        {
            var owner = (IView)view;
            object entity = owner.UpdatingEntityObject;
            if (entities != null)
                SetList(entity, entities);
            else
                entities = GetList(entity);
            ListView<TItemView> listView = Build(owner, entities);
            owner.RaisePropertyChanged(Name);
            return listView;
        }

        /// <summary>Gives the view's entity the entities of the list view's items (none for no list view) and makes its
        /// list view again.</summary>
        public void SetValue(IView view, ListView<TItemView> value, PropertyChangeTrigger trigger)
        {
            List<TItemEntity> entities = value == null
                ? new List<TItemEntity>()
                : value.Select(item => ((ViewBase<TItemEntity>)(object)item).Entity).ToList();
            CreateViewFromEntity((TView)view, entities);
        }

        /// <summary>The entities removed from the view's list since it was made.</summary>
        public IList<TItemEntity> GetRemovedItems(TView view)
        {
            return ((IView)view).ViewValues.TryGetValue(_removedKey, out object removed) ? (IList<TItemEntity>)removed : new List<TItemEntity>();
        }

        public override IList<TItemEntity> GetRemovedItems(ListView<TItemView> listView)
        {
            return listView != null && _removedByList.TryGetValue(listView, out List<TItemEntity> removed) ? removed : new List<TItemEntity>();
        }

        /// <summary>The entities of the list view's items added since it was made.</summary>
        public IList<TItemEntity> GetAddedItems(ListView<TItemView> listView)
        {
            return listView == null
                ? new List<TItemEntity>()
                : listView.OfType<UpdatableObjectBase>().Where(item => item.IsAdded).Select(item => ((ViewBase<TItemEntity>)(object)item).Entity).ToList();
        }

        /// <summary>The entities of the list view's items modified since it was made (the added ones left out).</summary>
        public IList<TItemEntity> GetModifiedItems(ListView<TItemView> listView)
        {
            return listView == null
                ? new List<TItemEntity>()
                : listView.OfType<UpdatableObjectBase>().Where(item => item.IsModified && !item.IsAdded).Select(item => ((ViewBase<TItemEntity>)(object)item).Entity).ToList();
        }

        /// <summary>Adds a new entity to the list, as the user does: PreviewAddItem may stop it; the item view starts adding.</summary>
        public TItemView Add(TView view, TItemEntity newEntity)
        {
            ListView<TItemView> listView = GetValue((IView)view);
            TItemView itemView = MakeItemView((IView)view, null);
            var preview = new PreviewAddItemEventArgs<TItemView>(view, listView, itemView);
            PreviewAddItem?.Invoke(view, preview);
            if (preview.Handled)
                return default(TItemView);
            ((ViewBase<TItemEntity>)(object)itemView).BeginAdd(newEntity);
            listView.Add(itemView);
            listView.CurrentItem = itemView;
            AddItem?.Invoke(view, new AddItemEventArgs<TItemView>(view, listView, itemView));
            return itemView;
        }

        /// <summary>Deletes items from the list, as the user does: PreviewDeleteItems may stop it, a DeleteRequestMessage
        /// is confirmed first. True when they were deleted.</summary>
        public bool Delete(TView view, IList<TItemView> items)
        {
            ListView<TItemView> listView = GetValue((IView)view);
            var preview = new PreviewDeleteItemsEventArgs<TItemView>(view, listView, items);
            PreviewDeleteItems?.Invoke(view, preview);
            if (preview.Handled)
                return false;
            var request = new DeleteRequestMessageEventArgs<TItemView>(view, listView, items);
            DeleteRequestMessage?.Invoke(view, request);
            if (!string.IsNullOrEmpty(request.Message)
                && MessageBox.Show(request.Message, string.Empty, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return false;
            bool hasItemClass = EntityInstancePropertyRegistry.TryGet(typeof(TItemView), out IEntityInstanceProperty itemClass);
            if (hasItemClass)
                foreach (TItemView item in items.ToList())
                    itemClass.PreviewDelete(item);
            foreach (TItemView item in items.ToList())
                listView.Remove(item);
            if (hasItemClass)
                foreach (TItemView item in items.ToList())
                    itemClass.Delete(item);
            DeleteItems?.Invoke(view, new DeleteItemsEventArgs<TItemView>(view, listView, items));
            return true;
        }

        private TItemView MakeItemView(IView owner, TItemEntity itemEntity)
        {
            var itemView = (ViewBase<TItemEntity>)(object)Activator.CreateInstance<TItemView>();
            itemView.Module = (owner as ViewBase<TEntity>)?.Module;
            itemView.Parent = owner.UpdatingEntityObject;
            itemView.ParentView = owner;
            if (itemEntity != null)
                itemView.Entity = itemEntity;
            return (TItemView)(object)itemView;
        }

        private ListView<TItemView> Build(IView owner, IList<TItemEntity> entities)
        {
            var listView = new ListView<TItemView>();
            listView.Owner = owner;
            listView.ViewFactory = entity => MakeItemView(owner, (TItemEntity)entity);
            listView.NewItemFactory = () =>
            {
                TItemView itemView = MakeItemView(owner, null);
                ((ViewBase<TItemEntity>)(object)itemView).BeginAdd(Activator.CreateInstance<TItemEntity>());
                return itemView;
            };
            foreach (TItemEntity itemEntity in (entities ?? Enumerable.Empty<TItemEntity>()).ToList())
            {
                TItemView itemView = MakeItemView(owner, itemEntity);
                ((ViewBase<TItemEntity>)(object)itemView).Owner = listView;
                listView.Add(itemView);
            }
            var removed = new List<TItemEntity>();
            owner.ViewValues[_removedKey] = removed;
            _removedByList.AddOrUpdate(listView, removed);
            owner.ViewValues[Name] = listView;

            listView.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                    foreach (ViewBase<TItemEntity> added in e.NewItems)
                        added.Owner = listView;
                if (e.OldItems != null)
                    foreach (ViewBase<TItemEntity> gone in e.OldItems)
                        if (ReferenceEquals(gone.Owner, listView))
                            gone.Owner = null;
                object entity = owner.UpdatingEntityObject;
                IList<TItemEntity> list = GetList(entity);
                if (list == null)
                    return;
                if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                    foreach (ViewBase<TItemEntity> added in e.NewItems)
                        if (added.Entity != null && !list.Contains(added.Entity))
                            list.Add(added.Entity);
                if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                    foreach (ViewBase<TItemEntity> gone in e.OldItems)
                        if (gone.Entity != null && list.Remove(gone.Entity))
                            removed.Add(gone.Entity);
                owner.RaisePropertyChanged(Name);
            };
            TItemView previous = default(TItemView);
            listView.CurrentChanging += (sender, e) =>
            {
                var preview = new PreviewCurrentItemChangeEventArgs<TItemView>(owner, listView, listView.CurrentItem);
                PreviewCurrentItemChange?.Invoke(owner, preview);
                e.Cancel = preview.Handled;
                previous = listView.CurrentItem;
            };
            listView.CurrentChanged += (sender, e) =>
                CurrentItemChange?.Invoke(owner, new CurrentItemChangeEventArgs<TItemView>(owner, listView, previous, listView.CurrentItem));

            ((INotifyCollectionChanged)listView.SortDescriptions).CollectionChanged += (sender, e) =>
                SortDescriptionsChanged?.Invoke(owner, new NotifyCollectionChangedEventArgs<TItemView>(owner, listView));
            listView.GroupDescriptions.CollectionChanged += (sender, e) =>
                GroupDescriptionsChanged?.Invoke(owner, new NotifyCollectionChangedEventArgs<TItemView>(owner, listView));

            listView.InsertingItem = (item, index) =>
            {
                var preview = new PreviewInsertItemEventArgs<TItemView>(owner, listView, item, index);
                PreviewInsertItem?.Invoke(owner, preview);
                return !preview.Handled;
            };
            listView.ItemInserted = (item, index) => InsertItem?.Invoke(owner, new InsertItemEventArgs<TItemView>(owner, listView, item, index));
            listView.Filter = item =>
            {
                var filter = new PreviewFilterEventArgs<TItemView>(item);
                PreviewFilter?.Invoke(owner, filter);
                return filter.Accept;
            };

            Created?.Invoke(owner, new ListPropertyEventArgs<TItemView>(owner, listView));
            return listView;
        }

        /// <summary>Announces the property's value again on the view.</summary>
        public void RaiseProperty(TView view) => ((IView)view).RaisePropertyChanged(Name);
    }
}

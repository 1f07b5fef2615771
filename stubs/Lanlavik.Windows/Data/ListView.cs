// Stand-in for the maker's framework class Lanlavik.Windows.Data.ListView<TView>: the views of a list property of a view
// (see ListViewBase), with navigation of its current item, the filter it shows its items through, the views made for
// entities added to it, and the totals shown under it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Totalization;

namespace Lanlavik.Windows.Data
{
    public class ListView<TView> : UIItemCollection<TView>, IEditableListView, Lanlavik.Data.IListViewBase
    {
        private int _deferredRefreshes;

        /// <summary>Whether an edit of the list is open (its items added and removed are then part of the owner's edit).</summary>
        public bool IsEditing { get; private set; }

        /// <summary>Opens an edit of the list, before items are added to or removed from it.</summary>
        public void BeginEdit() => IsEditing = true;

        /// <summary>The edit state of the list: that of its first item under an edit, none when no item is edited.</summary>
        public Lanlavik.Data.EditState EditState
        {
            get
            {
                EditableAdapterBase edited = this.OfType<EditableAdapterBase>().FirstOrDefault(item => item.EditState != Lanlavik.Data.EditState.None);
                return edited == null ? Lanlavik.Data.EditState.None : edited.EditState;
            }
        }

        /// <summary>Makes the view of an entity added to the list (set by the list property that made the list).</summary>
        internal Func<object, TView> ViewFactory { get; set; }

        /// <summary>The filter the items are shown through while <see cref="Filtered"/>; null shows them all.</summary>
        public Predicate<TView> Filter { get; set; }

        /// <summary>Whether the items are shown through <see cref="Filter"/>.</summary>
        public bool Filtered { get; set; } = true;

        /// <summary>Whether the current item may be left while its view holds violations (the user moves on and corrects
        /// it later).</summary>
        public bool CanNavigateOnError { get; set; }

        private IEnumerable<TView> Shown => Filtered && Filter != null ? this.Where(item => Filter(item)) : this;

        /// <summary>How many items are shown.</summary>
        public int FilteredCount => Shown.Count();

        /// <summary>The item shown at that position.</summary>
        public TView GetItemView(int index) => Shown.ElementAt(index);

        public bool MoveCurrentToFirst() => MoveCurrentToPosition(0);

        /// <summary>Whether the list holds no item.</summary>
        public bool IsEmpty => Count == 0;

        /// <summary>The item whose entity has this key: a dictionary of key property names and values (a violation's
        /// EntityRefKey), else the value of its Id; null when none has it.</summary>
        public TView GetView(object key)
        {
            foreach (TView item in this)
            {
                object entity = item is Internal.IView view ? view.UpdatingEntityObject : (object)item;
                if (entity == null)
                    continue;
                if (key is IDictionary<string, object> keys)
                {
                    if (keys.Count != 0 && keys.All(k => Equals(entity.GetType().GetProperty(k.Key)?.GetValue(entity), k.Value)))
                        return item;
                }
                else if (Equals(entity.GetType().GetProperty("Id")?.GetValue(entity), key))
                {
                    return item;
                }
            }
            return default(TView);
        }

        /// <summary>Validates every item's view (each shows its own violations); true when all are valid.</summary>
        public bool Validate(System.Globalization.CultureInfo cultureInfo)
        {
            bool valid = true;
            foreach (var item in this)
            {
                if (item is Internal.IView view && !view.Validate(cultureInfo))
                    valid = false;
            }
            return valid;
        }

        public bool MoveCurrentToLast() => MoveCurrentToPosition(Count - 1);

        /// <summary>Adds the view of the entity and gives its position; with <see cref="ListViewAddState.MovePosition"/> it becomes the current item.</summary>
        public int AddEntity(object entity, ListViewAddState state = ListViewAddState.None)
        {
            if (ViewFactory == null)
                throw new InvalidOperationException("The list view makes no view of an entity: it was not made by a list property.");
            TView view = ViewFactory(entity);
            Add(view);
            if (state == ListViewAddState.MovePosition)
                MoveCurrentToLast();
            if (state == ListViewAddState.Adding && view is IEditableObject editable)
            {
                editable.BeginEdit();
                _adding.Add(editable);
            }
            return Count - 1;
        }

        /// <summary>Inserts the view of the entity at the position (the end when past it) and gives it.</summary>
        public TView InsertEntity(int index, object entity)
        {
            if (ViewFactory == null)
                throw new InvalidOperationException("The list view makes no view of an entity: it was not made by a list property.");
            TView view = ViewFactory(entity);
            Insert(Math.Max(0, Math.Min(index, Count)), view);
            return view;
        }

        /// <summary>Makes the view of a new entity being added (set by the list property that made the list).</summary>
        internal Func<TView> NewItemFactory { get; set; }

        /// <summary>Adds the view of a new entity, its edit begun as an addition, makes it the current item and gives it.</summary>
        public TView Add()
        {
            if (NewItemFactory == null)
                throw new InvalidOperationException("The list view makes no new item: it was not made by a list property.");
            TView view = NewItemFactory();
            Add(view);
            MoveCurrentTo(view);
            return view;
        }

        /// <summary>Asked before a new item is inserted (set by the list property that made the list); false stops it.</summary>
        internal Func<TView, int, bool> InsertingItem { get; set; }

        /// <summary>Told once a new item was inserted (set by the list property that made the list).</summary>
        internal Action<TView, int> ItemInserted { get; set; }

        /// <summary>
        /// Inserts the view of a new entity at the position (the end when past it), its edit begun as an addition, makes it
        /// the current item and gives it; the default when the insertion was stopped.
        /// </summary>
        public TView Insert(int index)
        {
            if (NewItemFactory == null)
                throw new InvalidOperationException("The list view makes no new item: it was not made by a list property.");
            TView view = NewItemFactory();
            index = Math.Max(0, Math.Min(index, Count));
            if (InsertingItem != null && !InsertingItem(view, index))
                return default(TView);
            Insert(index, view);
            MoveCurrentTo(view);
            ItemInserted?.Invoke(view, index);
            return view;
        }

        object IEditableListView.AddNew() => Add();

        object Lanlavik.Data.IListViewBase.Add() => Add();

        /// <summary>Removes the selected items (the current one when none is selected); true when one was removed.</summary>
        bool IEditableListView.RemoveSelected()
        {
            List<TView> removed = SelectedItems.Count != 0 ? SelectedItems.ToList() : CurrentItem == null ? new List<TView>() : new List<TView> { CurrentItem };
            foreach (TView item in removed)
                Remove(item);
            return removed.Count != 0;
        }

        /// <summary>Removes the selected items from the list.</summary>
        public void RemoveSelectedItems()
        {
            foreach (TView item in SelectedItems.ToList())
                Remove(item);
        }

        /// <summary>Cancels the list's edit: the items being added leave the list, the edits of the others are cancelled.</summary>
        public void CancelEdit()
        {
            foreach (TView item in this.ToList())
            {
                if (item is UpdatableObjectBase updatable && updatable.IsAdding)
                {
                    if (item is IEditableObject adding)
                        adding.CancelEdit();
                    Remove(item);
                }
                else if (item is IEditableObject editable && editable.IsEditing)
                {
                    editable.CancelEdit();
                }
            }
            _adding.Clear();
            IsEditing = false;
        }

        /// <summary>Ends the list's edit: the edits of its items are ended (the items being added stay in the list).</summary>
        public void EndEdit()
        {
            foreach (TView item in this.ToList())
            {
                if (item is IEditableObject editable && editable.IsEditing)
                    editable.EndEdit();
            }
            _adding.Clear();
            IsEditing = false;
        }

        private readonly List<IEditableObject> _adding = new List<IEditableObject>();

        /// <summary>Ends the adding edit of the items added with <see cref="ListViewAddState.Adding"/>.</summary>
        public void ForceEndEditOnAdding()
        {
            List<IEditableObject> adding = _adding.ToList();
            _adding.Clear();
            foreach (IEditableObject editable in adding)
            {
                if (editable.IsEditing)
                    editable.EndEdit();
            }
        }

        /// <summary>Removes the current item, if there is one.</summary>
        public void RemoveCurrentItem()
        {
            if (CurrentPosition >= 0 && CurrentPosition < Count)
                RemoveAt(CurrentPosition);
        }

        /// <summary>Adds the view of the entity without changing the current item.</summary>
        public int AddEntityWithoutMove(object entity) => AddEntity(entity, ListViewAddState.None);

        /// <summary>Adds the views of the entities without changing the current item.</summary>
        public void AddRangeEntityWithoutMove(IEnumerable entities)
        {
            foreach (object entity in entities.Cast<object>().ToList())
                AddEntityWithoutMove(entity);
        }

        /// <summary>Adds the views of the entities.</summary>
        public void AddRangeEntity(IEnumerable entities)
        {
            foreach (object entity in entities.Cast<object>().ToList())
                AddEntity(entity);
        }

        /// <summary>Adds the views of the entities, then validates the items as asked (after the whole range is added).</summary>
        public void AddRangeEntity(IEnumerable entities, ListViewAddRangeTriggerValidation triggerValidation)
        {
            AddRangeEntity(entities);
            if (triggerValidation == ListViewAddRangeTriggerValidation.AfterAdd)
                Validate(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Loads the views of the entities, as loaded ones (no edit begun), after the items the list holds.</summary>
        public void LoadEntities(IEnumerable entities)
        {
            if (entities != null)
                AddRangeEntity(entities);
        }

        /// <summary>Puts the views of the entities in place of the items; with <paramref name="beginEdit"/> the list's edit is
        /// opened first, so that the change is part of the owner's edit.</summary>
        public void SetValues(IEnumerable entities, bool beginEdit)
        {
            if (beginEdit)
                BeginEdit();
            Clear();
            if (entities != null)
                AddRangeEntity(entities);
        }

        /// <summary>Puts the views of the entities given as an object (a collection of them) in place of the items.</summary>
        public void SetValues(object entities, bool beginEdit) => SetValues((IEnumerable)entities, beginEdit);

        /// <summary>Shows the items again (their filter, sort and grouping applied anew); held while a <see cref="DeferRefresh"/> is open.</summary>
        public void Refresh()
        {
            if (_deferredRefreshes == 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Holds the refreshes until the object given is disposed, then refreshes once.</summary>
        public IDisposable DeferRefresh()
        {
            _deferredRefreshes++;
            return new DeferredRefresh(this);
        }

        /// <summary>Whether the refreshes are held (a <see cref="DeferRefresh"/> is open).</summary>
        public bool IsDeferredRefresh => _deferredRefreshes > 0;

        /// <summary>Ends the last <see cref="DeferRefresh"/> opened (as disposing it does): the held refresh is done.</summary>
        public void EnableRefresh()
        {
            if (_deferredRefreshes > 0)
                _deferredRefreshes--;
            Refresh();
        }

        private sealed class DeferredRefresh : IDisposable
        {
            private ListView<TView> _list;

            public DeferredRefresh(ListView<TView> list)
            {
                _list = list;
            }

            public void Dispose()
            {
                if (_list == null)
                    return;
                _list.EnableRefresh();
                _list = null;
            }
        }

        /// <summary>The view of the entity of that key among the items (null when none).</summary>
        public TView GetViewFromEntityKey(Lanlavik.Data.EntityKey key)
        {
            if (key == null)
                return default(TView);
            return this.FirstOrDefault(view => view is Internal.IView entityView && key.Match(entityView.UpdatingEntityObject));
        }

        /// <summary>The sums shown under the list.</summary>
        public DataTotal DataTotal { get; } = new DataTotal();

        /// <summary>Whether sums are shown under the list.</summary>
        public bool HasDataTotal => DataTotal.IsInitialized;

        /// <summary>Computes the sums over the items.</summary>
        public void InitTotals() => DataTotal.InitTotals(this);

        public void RemoveDataTotal() => DataTotal.Clear();

        /// <summary>The groups of the shown items by the list's group descriptions (the WPF collection view's groups, nested by
        /// level); null when the list has no group description.</summary>
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<object> Groups
        {
            get
            {
                if (GroupDescriptions.Count == 0)
                    return null;
                var view = new System.Windows.Data.ListCollectionView(Shown.Cast<object>().ToList());
                foreach (System.ComponentModel.GroupDescription groupDescription in GroupDescriptions)
                    view.GroupDescriptions.Add(groupDescription);
                return view.Groups;
            }
        }
    }
}

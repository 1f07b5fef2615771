// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.UIValueLookupModule: a lookup offering values the module
// lists itself (LoadValues: an enum's members, ids of its own), each shown by its text (ValueToText). Its list shows one
// item a value; the values chosen (SelectedKeys) are those whose item is selected when the field it is open for commits
// its selection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.Windows.Lookups
{
    public abstract class UIValueLookupModule<TModule, TValue, TParams>
        : UILookupModuleBase<TModule, ValueEntity<TValue>, EntityViewBase<ValueEntity<TValue>>, TValue, TParams, EntityViewBase<TParams>>, ILookupModule
        where TParams : class
    {
        private LookupManagerBase _currentManager;
        private IList<ValueEntity<TValue>> _itemsSource;
        private ListViewBase<EntityViewBase<ValueEntity<TValue>>> _items;

        /// <summary>Takes the values chosen in the list of the field a manager (or an element of the list) belongs to.</summary>
        public static ICommand CommitSelectionCommand => LookupCommands.CommitSelectionCommand;

        /// <summary>The values offered, in order.</summary>
        protected abstract IEnumerable<TValue> LoadValues();

        /// <summary>The text shown for a value.</summary>
        protected virtual string ValueToText(TValue value) => value?.ToString() ?? string.Empty;

        protected override IEnumerable<ValueEntity<TValue>> LoadEntities() => LoadValues().Select(v => new ValueEntity<TValue>(v));

        protected override TValue EntityToKey(ValueEntity<TValue> entity) => entity.Value;

        protected override string ViewToText(EntityViewBase<ValueEntity<TValue>> view) => ValueToText(view.Entity.Value);

        /// <summary>The items of the list, one view a value loaded (made again when the values are loaded again).</summary>
        public new ListViewBase<EntityViewBase<ValueEntity<TValue>>> Items
        {
            get
            {
                IList<ValueEntity<TValue>> source = base.Items;
                if (_items == null || !ReferenceEquals(source, _itemsSource))
                {
                    _itemsSource = source;
                    _items = new ListViewBase<EntityViewBase<ValueEntity<TValue>>>();
                    foreach (ValueEntity<TValue> entity in source)
                        _items.Add(MakeView(entity));
                }
                return _items;
            }
        }

        /// <summary>The item of a value (null when the value is not offered).</summary>
        protected EntityViewBase<ValueEntity<TValue>> KeyToItem(TValue key)
            => Items.FirstOrDefault(item => EqualityComparer<TValue>.Default.Equals(item.Entity.Value, key));

        /// <summary>The manager of the field the list is open for; the values chosen are taken when that field commits.</summary>
        public LookupManagerBase CurrentManager
        {
            get { return _currentManager; }
            set
            {
                if (_currentManager?.Lookup != null)
                    _currentManager.Lookup.Commited -= Lookup_Commited;
                _currentManager = value;
                if (_currentManager?.Lookup != null)
                    _currentManager.Lookup.Commited += Lookup_Commited;
            }
        }

        private void Lookup_Commited(object sender, EventArgs e)
        {
            SelectedKeys.Clear();
            foreach (EntityViewBase<ValueEntity<TValue>> item in Items.Where(item => item.IsSelected))
                SelectedKeys.Add(item.Entity.Value);
            RaisePropertyChanged(nameof(SelectedKeys));
        }
    }
}

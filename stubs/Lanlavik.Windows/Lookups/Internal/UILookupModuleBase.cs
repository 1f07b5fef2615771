// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.Internal.UILookupModuleBase: the module behind a lookup
// control. It keeps a filter entity (Params, set by the Initialize handlers registered per view property in
// LookupEvents), loads its entities (LoadEntities), turns keys into entities and back, filters them on what the user
// types, as a module (see UIModuleBase).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Lookups.Internal
{
    public abstract class UILookupModuleBase<TModule, TEntity, TEntityView, TKey, TFilter, TFilterView>
        : UIModuleBase<UILookupModuleEntity<TEntity, TFilter>>
        where TEntity : class where TFilter : class
    {
        private TFilterView _params;
        private LookupItemList<TEntity> _loaded;

        /// <summary>The list of the entities the lookup loaded, as a property of the module: Created is raised each time
        /// it is made again (each load).</summary>
        public static readonly LookupItemsProperty<TEntityView> ItemsProperty = new LookupItemsProperty<TEntityView>();

        protected UILookupModuleBase()
        {
            Entity = new UILookupModuleEntity<TEntity, TFilter> { Filter = Activator.CreateInstance<TFilter>(), SelectedKeys = (System.Collections.IList)SelectedKeys };
        }

        /// <summary>The Initialize events of this lookup kind, per view property it is bound to: the lookup module's, whatever
        /// view types a caller names the base with.</summary>
        public static new LookupEvents<TFilter> LookupEvents => LookupEventsOfModule<TModule, TFilter>.Events;

        /// <summary>The view of the filter entity the lookup loads with.</summary>
        public TFilterView Params
        {
            get
            {
                if (_params == null)
                {
                    var view = (ViewBase<TFilter>)(object)Activator.CreateInstance<TFilterView>();
                    view.Module = this;
                    view.ParentView = this;
                    view.Entity = Entity.Filter;
                    _params = (TFilterView)(object)view;
                }
                return _params;
            }
        }

        /// <summary>The entities loaded (loaded on first use), with the one current in the list.</summary>
        public LookupItemList<TEntity> Items
        {
            get
            {
                if (_loaded == null)
                    Load();
                return _loaded;
            }
        }

        /// <summary>Runs the module's own initialization, then the Initialize handlers registered for the view property
        /// (the lookup kind's, the property's own, the view's module's), which set Params from the view.</summary>
        public void Initialize(IPropertyDescriptor sourceProperty, object entityView, InitializeTrigger trigger, QueryFilterParams filterParams)
        {
            object param = filterParams;
            OnInitialize(trigger, ref param);
            FilterParams = param as QueryFilterParams;
            var e = new InitializeLookupModuleEventArgs<TFilter>(Entity.Filter, sourceProperty, entityView, trigger, param as QueryFilterParams)
            {
                Manager = new LookupManagerBase(null, this as ILookupModule) { SelectedKeys = (System.Collections.IList)SelectedKeys }
            };
            LookupEvents.RaiseInitialize(sourceProperty, this, e);
            (sourceProperty as ILookupInitializeSource)?.Initialize?.Raise(this, e);
            if ((entityView as IView)?.Module is IModuleLookupEventsOwner owner && !ReferenceEquals(owner, this))
                owner.LookupEvents.RaiseInitialize(sourceProperty, this, e);
        }

        /// <summary>Whether one entity or several may be picked in the list (one by default).</summary>
        public Microsoft.Windows.Controls.DataGridSelectionMode SelectionMode { get; set; } = Microsoft.Windows.Controls.DataGridSelectionMode.Single;

        /// <summary>The kind of lookup the module is open for (by default the kind named after the module).</summary>
        public LookupKind CurrentKind { get; set; } = LookupKindsManager.GetKind(typeof(TModule).Name);

        /// <summary>What the user typed when the lookup was last initialized; null when it was opened without a text.</summary>
        public QueryFilterParams FilterParams { get; private set; }

        /// <summary>Whether the list may drop down: false when an OnShowing override cancels it.</summary>
        public bool Show()
        {
            var e = new CancelEventArgs();
            OnShowing(e);
            return !e.Cancel;
        }

        /// <summary>The entity a text typed by the user stands for when it matches none: a new one the module saves and adds
        /// to its entities (null when the module makes none).</summary>
        public TEntity AddUnknownValue(string text)
        {
            TEntity entity = UnknownValueToNewEntity(text);
            if (entity == null)
                return null;
            SaveNewEntity(entity);
            Items.Add(entity);
            return entity;
        }

        /// <summary>The key the lookup takes when the user picks the entity (the entity OnEntitySelected gives for it;
        /// the default key when it gives none).</summary>
        public TKey SelectEntity(TEntity entity)
        {
            TEntity selected = OnEntitySelected(entity);
            if (selected == null)
                return DefaultKey is TKey key ? key : default(TKey);
            TKey selectedKey = EntityToKey(selected);
            if (!SelectedKeys.Contains(selectedKey))
                SelectedKeys.Add(selectedKey);
            return selectedKey;
        }

        /// <summary>The keys of the entities the user picked in the lookup.</summary>
        public IList<TKey> SelectedKeys { get; } = new List<TKey>();

        /// <summary>Confirms the selection: runs OnCommiting, which may change the selected keys before the lookup takes
        /// them.</summary>
        public void CommitSelection()
        {
            OnCommiting();
        }

        /// <summary>Called when the selection is confirmed, before the lookup takes the selected keys.</summary>
        protected virtual void OnCommiting()
        {
        }

        /// <summary>The key the lookup takes when no entity is picked (null: the key type's default).</summary>
        protected virtual object DefaultKey => null;

        /// <summary>The entity the lookup takes for the one the user picked (itself by default).</summary>
        protected virtual TEntity OnEntitySelected(TEntity entity) => entity;

        /// <summary>Called when the lookup is initialized, before the Initialize handlers; may change the parameters.</summary>
        protected virtual void OnInitialize(InitializeTrigger trigger, ref object param)
        {
        }

        /// <summary>Called before the list drops down; setting Cancel keeps it closed.</summary>
        protected virtual void OnShowing(CancelEventArgs e)
        {
        }

        protected virtual TEntity UnknownValueToNewEntity(string text) => null;

        protected virtual void SaveNewEntity(TEntity newEntity)
        {
        }

        /// <summary>Loads the entities again.</summary>
        public void Load()
        {
            _loaded = new LookupItemList<TEntity>(LoadItems() ?? Enumerable.Empty<TEntity>());
            Entity.Items = _loaded;
            RaisePropertyChanged(nameof(Items));
            ItemsProperty.RaiseCreated(this);
        }

        protected virtual IEnumerable<TEntity> LoadEntities() => Enumerable.Empty<TEntity>();

        /// <summary>The entities Load keeps: by default those LoadEntities gives (a one-pass lookup reads its cache).</summary>
        protected virtual IEnumerable<TEntity> LoadItems() => LoadEntities();

        /// <summary>The key of an entity: its property marked [Key], else its Id.</summary>
        protected virtual TKey EntityToKey(TEntity entity)
        {
            PropertyInfo key = typeof(TEntity).GetProperties().FirstOrDefault(p => p.GetCustomAttribute<KeyAttribute>() != null)
                               ?? typeof(TEntity).GetProperty("Id");
            if (key == null)
                throw new NotSupportedException(typeof(TEntity).FullName + " has no key: its lookup must override EntityToKey.");
            return (TKey)key.GetValue(entity);
        }

        /// <summary>The loaded entity of a key (null when none).</summary>
        protected virtual TEntity KeyToEntity(TKey key) => Items.FirstOrDefault(e => EqualityComparer<TKey>.Default.Equals(EntityToKey(e), key));

        /// <summary>The text shown for an entity.</summary>
        protected virtual string ViewToText(TEntityView view) => ((ViewBase<TEntity>)(object)view).Entity?.ToString() ?? string.Empty;

        protected TEntityView MakeView(TEntity entity)
        {
            var view = (ViewBase<TEntity>)(object)Activator.CreateInstance<TEntityView>();
            view.Module = this;
            view.ParentView = this;
            view.Entity = entity;
            return (TEntityView)(object)view;
        }

        /// <summary>The loaded entities whose text holds what the user typed; autocompletion is the text of the first
        /// one starting with it.</summary>
        protected virtual IEnumerable<TEntityView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            string criteria = Convert.ToString(param?.Criteria) ?? string.Empty;
            List<TEntityView> views = Items.Select(MakeView)
                .Where(v => ViewToText(v).IndexOf(criteria, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .ToList();
            autocompletion = views.Select(ViewToText).FirstOrDefault(t => t.StartsWith(criteria, StringComparison.CurrentCultureIgnoreCase));
            return views;
        }

        public virtual void ClearFilters()
        {
            Entity.Filter = Activator.CreateInstance<TFilter>();
            _params = default(TFilterView);
            RaisePropertyChanged(nameof(Params));
        }
    }

    /// <summary>The lookup events of a lookup module kind.</summary>
    internal static class LookupEventsOfModule<TModule, TFilter>
    {
        public static readonly LookupEvents<TFilter> Events = new LookupEvents<TFilter>();
    }
}

// Stand-in for the maker's framework classes Lanlavik.Windows.Data.UIListModule<TEntity, TEntityView, TModuleManager> and
// UIListModule<TEntity, TEntityView>: a module showing a list of entities (its entity, a ListOfEntities) through the views of
// CurrentItems, one of them current, its commands run by a manager of TModuleManager (a UIListModuleManager unless named).
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.Windows.Data
{
    public abstract class UIListModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView, UIListModuleManager> where TEntity : class
    {
        protected UIListModule()
        {
        }

        protected UIListModule(UIModuleBaseOptions options) : base(options)
        {
        }

        protected UIListModule(params UIModuleOption[] moduleOptions) : base(moduleOptions)
        {
        }
    }

    public abstract class UIListModule<TEntity, TEntityView, TModuleManager> : UIModuleBase<ListOfEntities<TEntity>>
        where TEntity : class where TModuleManager : UIModuleManager, new()
    {
        public static readonly EntityListProperty<ListOfEntities<TEntity>, UIListModule<TEntity, TEntityView, TModuleManager>, TEntity, TEntityView> CurrentItemsProperty =
            new EntityListProperty<ListOfEntities<TEntity>, UIListModule<TEntity, TEntityView, TModuleManager>, TEntity, TEntityView>("CurrentItems");

        protected UIListModule() : this(UIModuleBaseOptions.None)
        {
        }

        protected UIListModule(UIModuleBaseOptions options) : base(options)
        {
            Entity = new ListOfEntities<TEntity>();
        }

        protected UIListModule(params UIModuleOption[] moduleOptions) : this(UIModuleOption.BaseOptions(moduleOptions))
        {
            ListOptions = UIModuleOption.ListOptions(moduleOptions);
        }

        internal override UIModuleManager CreateManager()
        {
            var manager = new TModuleManager();
            manager.Attach(this);
            return manager;
        }

        /// <summary>Makes the views of entities for the module's lists (a view is then added by the caller).</summary>
        protected AdapterFactory AdapterFactory { get; } = new AdapterFactory();

        /// <summary>The options of the list module given to its constructor.</summary>
        public UIListModuleOptions ListOptions { get; private set; }

        /// <summary>Turns a list option on (a cut takes the save mode off for its length, then puts it back).</summary>
        protected void AddOption(UIListModuleOptions option)
        {
            ListOptions |= option;
        }

        /// <summary>Turns a list option off.</summary>
        protected void RemoveOption(UIListModuleOptions option)
        {
            ListOptions &= ~option;
        }

        /// <summary>The views of the module's entities.</summary>
        public ListView<TEntityView> CurrentItems => GetValue(CurrentItemsProperty);

        public TEntityView CurrentItem => CurrentItems == null ? default(TEntityView) : CurrentItems.CurrentItem;

        private ListOfEntities<TEntity> _hookedEntities;

        /// <summary>The entities the module shows (its entity); their views are made again when they are loaded (LoadFrom).</summary>
        public ListOfEntities<TEntity> CurrentEntities
        {
            get
            {
                if (!ReferenceEquals(_hookedEntities, Entity))
                {
                    if (_hookedEntities != null)
                        _hookedEntities.Loaded -= CurrentEntities_Loaded;
                    _hookedEntities = Entity;
                    if (_hookedEntities != null)
                        _hookedEntities.Loaded += CurrentEntities_Loaded;
                }
                return Entity;
            }
        }

        private void CurrentEntities_Loaded(object sender, System.EventArgs e)
        {
            if (!ReferenceEquals(sender, Entity))
                return;
            CurrentItemsProperty.CreateViewFromEntity(this, Entity);
            RaisePropertyChanged(nameof(CurrentItems));
            RaisePropertyChanged(nameof(CurrentItem));
        }

        /// <summary>The view of the entity of that key among the module's views (null when none).</summary>
        public TEntityView GetViewFromEntityKey(EntityKey key)
        {
            if (key == null || CurrentItems == null)
                return default(TEntityView);
            return CurrentItems.FirstOrDefault(view => view is ViewBase<TEntity> entityView && key.Match(entityView.Entity));
        }

        /// <summary>The entities taken out of the list since its views were made.</summary>
        public IList<TEntity> DeletedEntities => CurrentItemsProperty.GetRemovedItems(CurrentItems);

        /// <summary>The entities of the views added to the list (the entities to create).</summary>
        public IList<TEntity> AddedEntities => ItemEntities(view => view.IsAdded);

        /// <summary>The entities of the views modified and not added (the entities to update).</summary>
        public IList<TEntity> ModifiedEntities => ItemEntities(view => view.IsModified && !view.IsAdded);

        private IList<TEntity> ItemEntities(System.Func<ViewBase<TEntity>, bool> predicate)
        {
            if (CurrentItems == null)
                return new List<TEntity>();
            return CurrentItems.OfType<ViewBase<TEntity>>().Where(view => view.Entity != null && predicate(view)).Select(view => view.Entity).ToList();
        }

        /// <summary>Shows these entities (the views are made again).</summary>
        public void SetEntities(IEnumerable<TEntity> entities)
        {
            CurrentItemsProperty.CreateViewFromEntity(this, new ListOfEntities<TEntity>(entities ?? Enumerable.Empty<TEntity>()));
            RaisePropertyChanged(nameof(CurrentItems));
            RaisePropertyChanged(nameof(CurrentItem));
        }

        /// <summary>
        /// Ends the edits of the items, validating each; stops at none, reports all. In item save mode the save takes the
        /// current item alone.
        /// </summary>
        protected override BusinessResult SaveDefault()
        {
            var result = new BusinessResult();
            if (IsReadOnly || CurrentItems == null)
                return result;
            IEnumerable<ViewBase<TEntity>> saved = (ListOptions & UIListModuleOptions.ItemSaveMode) != 0
                ? new[] { CurrentItem as ViewBase<TEntity> }.Where(v => v != null)
                : CurrentItems.Cast<ViewBase<TEntity>>();
            foreach (ViewBase<TEntity> item in saved.Where(v => v.IsEditing))
                result.Merge(item.EndEdit());
            return result;
        }

        protected override BusinessResult LoadDefault()
        {
            if (CurrentItems != null)
                foreach (ViewBase<TEntity> item in CurrentItems.Cast<ViewBase<TEntity>>())
                    item.CancelEdit();
            return new BusinessResult();
        }
    }
}

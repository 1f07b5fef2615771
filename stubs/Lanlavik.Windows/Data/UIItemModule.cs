// Stand-in for the maker's framework classes Lanlavik.Windows.Data.UIItemModule<TEntity, TEntityView, TModuleManager> and
// UIItemModule<TEntity, TEntityView>: a module showing one entity (CurrentEntity, held in its ItemOfEntity) through its view
// (CurrentItem), its commands run by a manager of TModuleManager (a UIItemModuleManager unless named); UIItemModule<TEntity>,
// a module whose entity has no view class of its own (the plain EntityViewBase).
using Lanlavik.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data
{
    public abstract class UIItemModule<TEntity> : UIItemModule<TEntity, EntityViewBase<TEntity>> where TEntity : class
    {
    }

    public abstract class UIItemModule<TEntity, TEntityView> : UIItemModule<TEntity, TEntityView, UIItemModuleManager> where TEntity : class
    {
        protected UIItemModule()
        {
        }

        protected UIItemModule(UIModuleBaseOptions options) : base(options)
        {
        }

        protected UIItemModule(params UIModuleOption[] moduleOptions) : base(moduleOptions)
        {
        }
    }

    public abstract class UIItemModule<TEntity, TEntityView, TModuleManager> : UIModuleBase<ItemOfEntity<TEntity>>
        where TEntity : class where TModuleManager : UIModuleManager, new()
    {
        private TEntityView _currentItem;

        protected UIItemModule()
        {
        }

        protected UIItemModule(UIModuleBaseOptions options) : base(options)
        {
        }

        protected UIItemModule(params UIModuleOption[] moduleOptions) : this(UIModuleOption.BaseOptions(moduleOptions))
        {
        }

        internal override UIModuleManager CreateManager()
        {
            var manager = new TModuleManager();
            manager.Attach(this);
            return manager;
        }

        public TEntity CurrentEntity
        {
            get { return Entity?.CurrentItem; }
            set
            {
                Entity = new ItemOfEntity<TEntity>(value);
                _currentItem = default(TEntityView);
                RaisePropertyChanged(nameof(CurrentEntity));
                RaisePropertyChanged(nameof(CurrentItem));
            }
        }

        /// <summary>The view of the current entity (made on first use).</summary>
        public TEntityView CurrentItem
        {
            get
            {
                if (_currentItem == null && CurrentEntity != null)
                {
                    var view = (ViewBase<TEntity>)(object)System.Activator.CreateInstance<TEntityView>();
                    view.Module = this;
                    view.ParentView = this;
                    view.Entity = CurrentEntity;
                    _currentItem = (TEntityView)(object)view;
                }
                return _currentItem;
            }
        }

        protected override BusinessResult SaveDefault()
        {
            if (IsReadOnly || CurrentItem == null)
                return new BusinessResult();
            BusinessResult result = ((ViewBase<TEntity>)(object)CurrentItem).EndEdit();
            if (result.IsSuccess)
                Entity = new ItemOfEntity<TEntity>(((ViewBase<TEntity>)(object)CurrentItem).Entity);
            return result;
        }

        /// <summary>Makes a new entity the current one, its view's edit begun as an addition (its default values set).</summary>
        protected override bool AddDefault()
        {
            if (IsReadOnly)
                return false;
            TEntity newEntity = System.Activator.CreateInstance<TEntity>();
            CurrentEntity = newEntity;
            ((ViewBase<TEntity>)(object)CurrentItem).BeginAdd(newEntity);
            return true;
        }

        protected override BusinessResult LoadDefault()
        {
            if (CurrentItem != null)
                ((ViewBase<TEntity>)(object)CurrentItem).CancelEdit();
            return new BusinessResult();
        }
    }
}

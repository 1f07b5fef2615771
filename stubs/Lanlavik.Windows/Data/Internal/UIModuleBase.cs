// Stand-in for the maker's framework class Lanlavik.Windows.Data.Internal.UIModuleBase<TEntity>: a module of the client, a
// view of what it shows that also provides the objects (data providers, caches) its views ask for, with its manager
// running its standard commands.
using System.Linq;
using System.Reflection;
using Lanlavik.ComponentModel;
using Lanlavik.Data;

namespace Lanlavik.Windows.Data.Internal
{
    public abstract class UIModuleBase<TEntity> : ViewBase<TEntity>, IUIModule, IModuleOperations, IHandlersRepository, IObjectProviderOwner, Lanlavik.Windows.Lookups.IModuleLookupEventsOwner where TEntity : class
    {
        private readonly ObjectContext _objects = new ObjectContext();

        protected UIModuleBase() : this(UIModuleBaseOptions.None)
        {
        }

        protected UIModuleBase(UIModuleBaseOptions options)
        {
            Options = options;
            Module = this;
            Manager = CreateManager();
            IsReadOnly = (options & UIModuleBaseOptions.ReadOnly) != 0;
        }

        public UIModuleBaseOptions Options { get; }

        /// <summary>The Initialize handlers of the lookups of the module's views, per view property (a lookup raises them
        /// after those of its own kind).</summary>
        public Lanlavik.Windows.Lookups.ModuleLookupEvents LookupEvents { get; } = new Lanlavik.Windows.Lookups.ModuleLookupEvents();

        /// <summary>The states the module is in.</summary>
        public Lanlavik.StateCollection States { get; } = new Lanlavik.StateCollection();

        public UIModuleManager Manager { get; }

        /// <summary>The manager running the module's commands (a list or item module makes its own kind).</summary>
        internal virtual UIModuleManager CreateManager() => new UIModuleManager(this);

        /// <summary>The module's objects (data providers, caches), which its helpers ask for.</summary>
        public ObjectContext Context => _objects;

        /// <summary>Where the module's handlers are looked up: the module itself unless a hosted module names its parent.</summary>
        protected virtual IHandlersRepository ParentHandlersRepository => this;

        /// <summary>Whether the module is still open.</summary>
        public override bool IsAlive => true;

        public T InstanceFor<T>(IObjectDescription<T> description) where T : class => _objects.InstanceFor(description);

        /// <summary>The object of T's own description (its static ObjectDescription field, Description first).</summary>
        public T InstanceFor<T>() where T : class => _objects.InstanceFor(DefaultDescription<T>());

        /// <summary>What the module gives of a type registered through RegisterOf, by type.</summary>
        private readonly System.Collections.Generic.Dictionary<System.Type, System.Func<object>> _registered = new System.Collections.Generic.Dictionary<System.Type, System.Func<object>>();

        /// <summary>The object registered for the type (RegisterOf), else the service of a contract (an interface), else the
        /// module's object of that type.</summary>
        public T InstanceOf<T>() where T : class
        {
            if (_registered.TryGetValue(typeof(T), out System.Func<object> registered))
                return (T)registered();
            return typeof(T).IsInterface ? Lanlavik.ServiceModel.ServiceProviderHelper<T>.Instance : InstanceFor<T>();
        }

        /// <summary>Registers the object as what the module gives of T (a contract's service given to the module in place of
        /// the application's); a null object registers nothing.</summary>
        public void RegisterOf<T>(T instance) where T : class
        {
            if (instance != null)
                _registered[typeof(T)] = () => instance;
        }

        /// <summary>Registers the implementation as what the module gives of the contract: a new one each time it is asked.</summary>
        public void RegisterOf<TContract, TImplementation>() where TContract : class where TImplementation : TContract, new()
        {
            _registered[typeof(TContract)] = () => new TImplementation();
        }

        internal static ObjectDescription<T> DefaultDescription<T>() where T : class
        {
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => typeof(ObjectDescription<T>).IsAssignableFrom(f.FieldType)).ToArray();
            FieldInfo field = fields.FirstOrDefault(f => f.Name == "Description") ?? fields.FirstOrDefault();
            return field != null ? (ObjectDescription<T>)field.GetValue(null) : ContextDescription<T>.Instance;
        }

        /// <summary>The module's confirmation before an item is deleted (the framework's text of the key
        /// "Lanlavik.Windows.Data.Message.ConfirmDelete").</summary>
        public override string DeleteRequestMessage => ApplicationResources.Instance.GetString("Lanlavik.Windows.Data.Message.ConfirmDelete");

        /// <summary>Shows the violations of a result and, when it holds an error, stops the running work.</summary>
        public void ThrowBusinessResult(BusinessResult businessResult)
        {
            if (!CheckBusinessResult(businessResult))
                throw new BusinessResultException(businessResult.GetAllViolationMessages());
        }

        /// <summary>How the business results of the module's work are gathered, from the last
        /// <see cref="BeginAggregateBusinessResult"/> on (None before).</summary>
        public AggregateBusinessResultMode AggregateMode { get; private set; }

        /// <summary>Begins gathering the business results of the work that follows in that mode (NotifyImmediatly: each
        /// result is shown as soon as it is thrown).</summary>
        public void BeginAggregateBusinessResult(AggregateBusinessResultMode mode)
        {
            AggregateMode = mode;
        }

        /// <summary>Called once the module is set up.</summary>
        public virtual void OnInitialized()
        {
        }

        BusinessResult IModuleOperations.SaveDefault() => SaveDefault();

        BusinessResult IModuleOperations.LoadDefault() => LoadDefault();

        bool IModuleOperations.AddDefault() => AddDefault();

        /// <summary>Adds a new item to the module: none by default (an item module makes a new current entity).</summary>
        protected virtual bool AddDefault() => false;

        protected virtual BusinessResult SaveDefault() => IsReadOnly ? new BusinessResult() : EndEdit();

        protected virtual BusinessResult LoadDefault()
        {
            CancelEdit();
            return new BusinessResult();
        }

        private static class ContextDescription<T> where T : class
        {
            public static readonly ObjectDescription<T> Instance = new ObjectDescription<T>(ObjectScope.Context);
        }
    }
}

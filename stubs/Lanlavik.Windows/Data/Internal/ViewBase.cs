// Stand-in for the maker's framework class Lanlavik.Windows.Data.Internal.ViewBase<TEntity>: the client-side view of an
// entity. Its entity properties read and write the entity (a copy of it while an edit is open: BeginEdit copies,
// EndEdit validates and commits, CancelEdit drops the copy), its view properties keep their value in the view, its
// command properties give the view's commands; every change is announced for binding, with the computed properties that
// DependOn it. It keeps the violations of its last checks for display.
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.Windows.Data.Internal
{
    public abstract class ViewBase<TEntity> : EditableAdapterBase<TEntity>, IView, IViewBase, Lanlavik.Data.IEditableObject, IIsAliveProvider where TEntity : class
    {
        private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private TEntity _entity;
        private TEntity _updatingEntity;

        public IDictionary<string, object> ViewValues { get; } = new Dictionary<string, object>();

        /// <summary>The entity as last committed.</summary>
        public override TEntity Entity
        {
            get { return _entity; }
            set
            {
                _entity = value;
                _updatingEntity = null;
                IsModifying = false;
                IsAdding = false;
                OnEntitySet(EntityInstancePropertyInitializedTrigger.SetEntity);
            }
        }

        /// <summary>The entity under edit: the copy made by BeginEdit, else the entity itself.</summary>
        public override TEntity UpdatingEntity => _updatingEntity ?? _entity;

        /// <summary>The entity committed by the last EndEdit.</summary>
        public TEntity UpdatedEntity { get; private set; }

        object IView.UpdatingEntityObject => UpdatingEntity;

        public IUIModule Module { get; set; }

        /// <summary>The list holding the view (null for a view in no list).</summary>
        public IListView Owner { get; set; }

        /// <summary>Whether the view is held by a list (it was not taken out of the list it was made in).</summary>
        public bool IsOwned => Owner != null;

        /// <summary>Whether the view is still in use: held by its list, or in no list.</summary>
        public virtual bool IsAlive => Owner == null || ((System.Collections.IList)Owner).Contains(this);

        /// <summary>Announces every property of the view again.</summary>
        public void Refresh() => RaisePropertyChanged(null);

        /// <summary>Announces every property of the view again (the module's name of <see cref="Refresh"/>).</summary>
        public void RaisePropertiesChanged() => Refresh();

        /// <summary>Whether the checks made on the view (its <see cref="BusinessResult"/>) hold a violation of the level.</summary>
        public bool HasViolation(BusinessViolationLevel level) => BusinessResult.HasViolations(level);

        /// <summary>The question asked before the view's entity is deleted (none: the list's own question).</summary>
        public virtual string DeleteRequestMessage => null;

        public object Parent { get; set; }

        public IEntityView ParentView { get; set; }

        private UpdatesPendingState? _updatesPendingState;

        /// <summary>The updates of the view not saved yet: the state the screen set (a recalculation by the user), else
        /// Added for a view being added, Modified for a modified one, None otherwise.</summary>
        public UpdatesPendingState UpdatesPendingState
        {
            get { return _updatesPendingState ?? (IsAdded ? UpdatesPendingState.Added : IsModified ? UpdatesPendingState.Modified : UpdatesPendingState.None); }
            set { _updatesPendingState = value; }
        }

        public virtual bool IsSelected { get; set; }

        /// <summary>The violations of the checks made on the view (CheckBusinessResult).</summary>
        public BusinessResult BusinessResult { get; } = new BusinessResult();

        /// <summary>The violations of the checks made on the view so far.</summary>
        public BusinessResult GetCurrentBusinessResult() => BusinessResult;

        /// <summary>The violations the checks made on the view found (those of its BusinessResult).</summary>
        public BusinessViolationCollection Violations => BusinessResult.Violations;

        public T InstanceFor<T>(IObjectDescription<T> description) where T : class => Module.InstanceFor(description);

        /// <summary>The object of T's own description (its static description field), asked of the view's module.</summary>
        public T InstanceFor<T>() where T : class => Module.InstanceFor(UIModuleBase<object>.DefaultDescription<T>());

        public T GetValue<T>(IPropertyDescriptor<T> property) => property.GetValue(this);

        /// <summary>Sets the value as the code does (an edit is opened on the entity when none is).</summary>
        public void SetValue<T>(IInputPropertyDescriptor<T> property, T value)
        {
            property.SetValue(this, value, PropertyChangeTrigger.None);
        }

        /// <summary>Sets the entity a reference property holds on the entity as it stands, opening no edit (its child
        /// view is made again on the next read).</summary>
        public void SetValueWithoutEdit<TView, TRefEntity, TRefView>(EntityReferenceProperty<TEntity, TView, TRefEntity, TRefView> property, TRefEntity value)
            where TRefEntity : class
        {
            property.SetEntityWithoutEdit(this, value);
        }

        /// <summary>Gives the entity as it stands the list of a list property, opening no edit, and makes its list view
        /// again.</summary>
        public void SetValueWithoutEdit<TView, TItemEntity, TItemView>(EntityListProperty<TEntity, TView, TItemEntity, TItemView> property, IList<TItemEntity> value)
            where TItemEntity : class
        {
            property.CreateViewFromEntity((TView)(object)this, value);
        }

        /// <summary>Sets the value of a value property on the entity as it stands, opening no edit (the overload below, its
        /// view named).</summary>
        public void SetValueWithoutEdit<TView, TValue>(ValuePropertyDescriptor<TEntity, TView, TValue> property, TValue value)
        {
            SetValueWithoutEdit<TValue>(property, value);
        }

        /// <summary>The same, the list property named with the type of its list view (a null list makes the list view
        /// again from the entity's list).</summary>
        public void SetValueWithoutEdit<TView, TItemEntity, TItemView, TListView>(ListPropertyDescriptor<TEntity, TView, TItemEntity, TItemView, TListView> property, IList<TItemEntity> value)
            where TItemEntity : class
        {
            if (!(property is EntityListProperty<TEntity, TView, TItemEntity, TItemView> listProperty))
                throw new NotSupportedException("The list property " + property + " makes no list view of its entities.");
            listProperty.CreateViewFromEntity((TView)(object)this, value);
        }

        /// <summary>Puts the values of the entity given in place of those of the view's entity (its public read-write
        /// properties); unless <paramref name="silent"/> an edit is opened first. The child views are made again from the
        /// new values on their next read, and every property is announced again.</summary>
        public void SetValues(TEntity values, bool silent)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));
            if (!silent)
                BeginEdit();
            TEntity target = UpdatingEntity;
            if (target == null)
                throw new InvalidOperationException("The view has no entity to set the values on.");
            foreach (PropertyInfo property in typeof(TEntity).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(target, property.GetValue(values));
            }
            foreach (string key in ViewValues.Where(pair => pair.Value is IListView || pair.Value is IView).Select(pair => pair.Key).ToList())
                ViewValues.Remove(key);
            Refresh();
        }

        /// <summary>Sets the value on the entity as it stands, opening no edit.</summary>
        public void SetValueWithoutEdit<T>(IInputPropertyDescriptor<T> property, T value)
        {
            _writingWithoutEdit = true;
            try
            {
                property.SetValue(this, value, PropertyChangeTrigger.None);
            }
            finally
            {
                _writingWithoutEdit = false;
            }
        }

        private bool _writingWithoutEdit;

        /// <summary>Opens an edit: later changes go to a copy of the entity until EndEdit or CancelEdit.</summary>
        public override void BeginEdit()
        {
            if (IsEditing || _entity == null)
                return;
            foreach (IEntityInstanceProperty instance in InstanceProperties)
                instance.PreviewEdit(this);
            _updatingEntity = (TEntity)MemberwiseCloneMethod.Invoke(_entity, null);
            IsModifying = true;
            IsCancelingEdit = false;
        }

        /// <summary>Starts the edit of a new entity, after its default values are set.</summary>
        public void BeginAdd(TEntity newEntity)
        {
            bool isRecordable = false;
            foreach (IEntityInstanceProperty instance in InstanceProperties)
                isRecordable |= instance.SetDefaultValues(this, newEntity);
            _entity = newEntity;
            _updatingEntity = null;
            BeginEdit();
            IsAdding = true;
            IsAdded = true;
            if (isRecordable)
                IsModified = true;
            OnEntitySet(EntityInstancePropertyInitializedTrigger.NewEntity);
        }

        /// <summary>Validates the entity under edit and, when valid, commits it. Returns the violations found.</summary>
        public override BusinessResult EndEdit()
        {
            BusinessResult result = ValidateEntity();
            if (!result.IsSuccess)
                return result;

            if (_updatingEntity != null)
            {
                _entity = _updatingEntity;
                _updatingEntity = null;
                IsModified = true;
            }
            UpdatedEntity = _entity;
            IsModifying = false;
            IsAdding = false;
            RaisePropertyChanged(nameof(IsEditing));
            return result;
        }

        /// <summary>The check of the base class's Validate: the entity's validations (of its instance
        /// properties).</summary>
        protected override bool ValidateInternal(CultureInfo cultureInfo) => ValidateEntity().IsSuccess;

        private BusinessResult ValidateEntity()
        {
            var result = new BusinessResult();
            foreach (IEntityInstanceProperty instance in InstanceProperties)
                instance.Validate(this, result);
            CheckBusinessResult(result);
            return result;
        }

        /// <summary>Drops the changes of the open edit.</summary>
        public override void CancelEdit()
        {
            if (!IsEditing)
                return;
            CancelEditInternal();
        }

        /// <summary>What CancelEdit does: the copy under edit is dropped with its violations.</summary>
        protected virtual void CancelEditInternal()
        {
            IsCancelingEdit = true;
            _updatingEntity = null;
            IsModifying = false;
            IsAdding = false;
            PropertiesViolations.Clear();
            BusinessResult.Clear();
            RaisePropertyChanged(null);
            IsCancelingEdit = false;
        }

        /// <summary>Keeps the violations of a check for display. True when it holds no error.</summary>
        public bool CheckBusinessResult(BusinessResult businessResult)
        {
            if (businessResult == null)
                return true;
            BusinessResult.Merge(businessResult);
            RaisePropertyChanged(nameof(BusinessResult));
            return businessResult.IsSuccess;
        }

        /// <summary>Keeps the violations of a result for display (as <see cref="CheckBusinessResult"/>) and, when it holds an
        /// error, stops the running work, as a module's ThrowBusinessResult does.</summary>
        public void ThrowBusinessResult(BusinessResult businessResult)
        {
            if (!CheckBusinessResult(businessResult))
                throw new BusinessResultException(businessResult.GetAllViolationMessages());
        }

        /// <summary>Records a warning on a member of the view (shown, not blocking). True when the view holds no error.</summary>
        public bool CheckBusinessWarning<T>(System.Linq.Expressions.Expression<Func<T>> member, int errorKind, string message, params object[] args)
        {
            var result = new BusinessResult();
            result.AddWarning(member, errorKind, message, args);
            return CheckBusinessResult(result) && BusinessResult.IsSuccess;
        }

        /// <summary>Records an error on a member of the view. Always false: the view holds an error.</summary>
        public bool CheckBusinessError<T>(System.Linq.Expressions.Expression<Func<T>> member, int errorKind, string message, params object[] args)
        {
            var result = new BusinessResult();
            result.AddError(member, errorKind, message, args);
            return CheckBusinessResult(result);
        }

        /// <summary>Records an error on the view. Always false: the view holds an error.</summary>
        public bool CheckBusinessError(int errorKind, string message)
        {
            var result = new BusinessResult();
            result.AddError(errorKind, message);
            return CheckBusinessResult(result);
        }

        public void ClearBusinessResult()
        {
            BusinessResult.Clear();
            PropertiesViolations.Clear();
            RaisePropertyChanged(nameof(BusinessResult));
        }

        /// <summary>Whether the view was initialized on an entity (its instance properties' Initialized events ran).</summary>
        public bool IsInitialized { get; private set; }

        private void OnEntitySet(EntityInstancePropertyInitializedTrigger trigger)
        {
            foreach (IEntityInstanceProperty instance in InstanceProperties)
                instance.Initialize(this, trigger);
            IsInitialized = true;
            RaisePropertyChanged(null);
        }

        /// <summary>The instance properties declared by the view's class and its bases.</summary>
        private IEnumerable<IEntityInstanceProperty> InstanceProperties
        {
            get
            {
                for (Type type = GetType(); type != null && type != typeof(object); type = type.BaseType)
                {
                    if (EntityInstancePropertyRegistry.TryGet(type, out IEntityInstanceProperty instance))
                        yield return instance;
                }
            }
        }

        /// <summary>The view class as a whole, for the view's own entity (see the two-argument EntityInstanceProperty).</summary>
        public class EntityInstanceProperty<TView> : Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<TEntity, TView>
        {
        }

        /// <summary>Reads and writes the entity property of the same name.</summary>
        public class EntityValueProperty<TView, TValue> : ValuePropertyDescriptor<TEntity, TView, TValue>
        {
            private PropertyInfo _entityProperty;

            public EntityValueProperty(string name) : base(name)
            {
            }

            private PropertyInfo EntityProperty(object entity)
            {
                if (_entityProperty == null || !_entityProperty.DeclaringType.IsInstanceOfType(entity))
                {
                    _entityProperty = entity.GetType().GetProperty(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                      ?? throw new MissingMemberException(entity.GetType().FullName, Name);
                }
                return _entityProperty;
            }

            protected override TValue Read(IView view)
            {
                object entity = view.UpdatingEntityObject;
                if (entity == null)
                    return default(TValue);
                object value = EntityProperty(entity).GetValue(entity);
                return value == null ? default(TValue) : (TValue)value;
            }

            protected override void Write(IView view, TValue value)
            {
                if (view is ViewBase<TEntity> entityView && !entityView._writingWithoutEdit)
                    entityView.BeginEdit();
                object entity = view.UpdatingEntityObject;
                if (entity == null)
                    throw new InvalidOperationException("The view has no entity to set " + Name + " on.");
                EntityProperty(entity).SetValue(entity, value);
            }
        }

        /// <summary>A value kept by the view itself, not by the entity.</summary>
        public class ViewValueProperty<TView, TValue> : ValuePropertyDescriptor<TEntity, TView, TValue>
        {
            private readonly TValue _defaultValue;

            public ViewValueProperty(string name) : this(name, default(TValue), ViewPropertyOptions.None)
            {
            }

            public ViewValueProperty(string name, TValue defaultValue) : this(name, defaultValue, ViewPropertyOptions.None)
            {
            }

            public ViewValueProperty(string name, ViewPropertyOptions options) : this(name, default(TValue), options)
            {
            }

            public ViewValueProperty(string name, TValue defaultValue, ViewPropertyOptions options) : base(name)
            {
                _defaultValue = defaultValue;
                Options = options;
            }

            public ViewPropertyOptions Options { get; }

            protected override TValue Read(IView view)
            {
                return view.ViewValues.TryGetValue(Name, out object value) ? (TValue)value : _defaultValue;
            }

            protected override void Write(IView view, TValue value)
            {
                view.ViewValues[Name] = value;
                if ((Options & ViewPropertyOptions.CausesValidation) != 0 && view is ViewBase<TEntity> entityView && entityView.Entity != null)
                {
                    var result = new BusinessResult();
                    foreach (IEntityInstanceProperty instance in entityView.InstanceProperties)
                        instance.Validate(entityView, result);
                    entityView.SetPropertyViolations(Name, result);
                }
            }
        }

        /// <summary>A value of the view class that the view keeps itself, registered under its name.</summary>
        public static Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<TEntity, TView, TValue> RegisterValue<TView, TValue>(string name)
        {
            return new Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<TEntity, TView, TValue>(name);
        }

        /// <summary>A command of the view class, registered with the handler that tells whether it can run on a view and
        /// the one that runs it (both given the view).</summary>
        public static ViewCommandProperty<TView> RegisterCommand<TView>(string name, Action<TView, ViewCommandPropertyEventArgs<TView>> canExecute,
            Action<TView, ViewCommandExecutedEventArgs<TView>> executed)
        {
            return new ViewCommandProperty<TView>(name,
                executed == null ? (EventHandler<ViewCommandExecutedEventArgs<TView>>)null : (sender, e) => executed((TView)sender, e),
                canExecute == null ? (EventHandler<ViewCommandCanExecuteEventArgs<TView>>)null : (sender, e) =>
                {
                    var args = new ViewCommandPropertyEventArgs<TView>(e.EntityView, e.Parameter);
                    canExecute((TView)sender, args);
                    e.CanExecute = args.CanExecute;
                });
        }

        /// <summary>A command of the view: its handlers get the view it runs on.</summary>
        public class ViewCommandProperty<TView> : IPropertyDescriptor<ViewCommand>
        {
            private readonly EventHandler<ViewCommandExecutedEventArgs<TView>> _executed;
            private readonly EventHandler<ViewCommandCanExecuteEventArgs<TView>> _canExecute;

            public ViewCommandProperty(string name, EventHandler<ViewCommandExecutedEventArgs<TView>> executed)
                : this(name, executed, null, CanExecuteTrigger.Default)
            {
            }

            public ViewCommandProperty(string name, EventHandler<ViewCommandExecutedEventArgs<TView>> executed, params IExtendedInputGesture[] gestures)
                : this(name, executed, null, CanExecuteTrigger.Default)
            {
                Gestures = gestures;
            }

            public ViewCommandProperty(string name, EventHandler<ViewCommandExecutedEventArgs<TView>> executed, EventHandler<ViewCommandCanExecuteEventArgs<TView>> canExecute)
                : this(name, executed, canExecute, CanExecuteTrigger.Default)
            {
            }

            public ViewCommandProperty(string name, EventHandler<ViewCommandExecutedEventArgs<TView>> executed, EventHandler<ViewCommandCanExecuteEventArgs<TView>> canExecute, params IExtendedInputGesture[] gestures)
                : this(name, executed, canExecute, CanExecuteTrigger.Default)
            {
                Gestures = gestures;
            }

            public ViewCommandProperty(string name, EventHandler<ViewCommandExecutedEventArgs<TView>> executed, EventHandler<ViewCommandCanExecuteEventArgs<TView>> canExecute, CanExecuteTrigger trigger)
            {
                Name = name;
                _executed = executed;
                _canExecute = canExecute;
                Trigger = trigger;
            }

            public string Name { get; }

            public CanExecuteTrigger Trigger { get; }

            public IExtendedInputGesture[] Gestures { get; }

            /// <summary>The view's command, made on first use.</summary>
            public ViewCommand GetValue(IView view)
            {
                if (!view.ViewValues.TryGetValue(Name, out object command))
                {
                    TView entityView = (TView)view;
                    command = new ViewCommand(Name, entityView,
                        parameter => _executed?.Invoke(entityView, new ViewCommandExecutedEventArgs<TView>(entityView, parameter)),
                        _canExecute == null ? (Func<object, bool>)null : parameter =>
                        {
                            var e = new ViewCommandCanExecuteEventArgs<TView>(entityView, parameter);
                            _canExecute(entityView, e);
                            return e.CanExecute;
                        });
                    view.ViewValues[Name] = command;
                    if (Trigger == CanExecuteTrigger.SourcePropertyChanged)
                        view.PropertyChanged += (s, e) => ((ViewCommand)view.ViewValues[Name]).RaiseCanExecuteChanged();
                }
                return (ViewCommand)command;
            }

            object IPropertyDescriptor.GetValue(object view) => GetValue((IView)view);
        }
    }
}

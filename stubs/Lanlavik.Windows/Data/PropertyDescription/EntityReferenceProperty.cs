// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<TEntity, TView, TRefEntity, TRefView>:
// an entity property holding another entity, shown as a child view (made on first read, on the entity's current
// reference, with the parent view and module of its parent).
using System;
using System.Reflection;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityReferenceProperty<TEntity, TView, TRefEntity, TRefView> : ReadOnlyPropertyDescriptor<TEntity, TView, TRefView>, IInputPropertyDescriptor<TRefView>
        where TEntity : class where TRefEntity : class
    {
        public EntityReferenceProperty(string name) : base(name)
        {
        }

        public event EventHandler<UpdatablePropertyChangedEventArgs<TEntity, TView, TRefView>> Changed;

        private PropertyInfo EntityProperty(object entity) =>
            entity.GetType().GetProperty(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new MissingMemberException(entity.GetType().FullName, Name);

        public TRefView GetValue(IView view)
        {
            object entity = view.UpdatingEntityObject;
            if (entity == null)
                return default(TRefView);
            var reference = (TRefEntity)EntityProperty(entity).GetValue(entity);
            if (reference == null)
                return default(TRefView);
            if (view.ViewValues.TryGetValue(Name, out object cached) && cached is ViewBase<TRefEntity> cachedView && ReferenceEquals(cachedView.Entity, reference))
                return (TRefView)cached;

            var child = (ViewBase<TRefEntity>)(object)Activator.CreateInstance<TRefView>();
            child.Module = (view as ViewBase<TEntity>)?.Module;
            child.Parent = entity;
            child.ParentView = view;
            child.Entity = reference;
            view.ViewValues[Name] = child;
            return (TRefView)(object)child;
        }

        public void SetValue(IView view, TRefView value, PropertyChangeTrigger trigger)
        {
            TRefView old = GetValue(view);
            (view as ViewBase<TEntity>)?.BeginEdit();
            object entity = view.UpdatingEntityObject;
            EntityProperty(entity).SetValue(entity, value == null ? null : ((ViewBase<TRefEntity>)(object)value).Entity);
            view.ViewValues.Remove(Name);
            Changed?.Invoke(view, new UpdatablePropertyChangedEventArgs<TEntity, TView, TRefView>(this, (TView)view, old, value, trigger));
            view.RaisePropertyChanged(Name);
        }

        /// <summary>Sets the entity held on the view's entity as it stands, opening no edit; the child view is made again
        /// on the next read.</summary>
        public void SetEntityWithoutEdit(IView view, TRefEntity reference)
        {
            TRefView old = GetValue(view);
            object entity = view.UpdatingEntityObject;
            EntityProperty(entity).SetValue(entity, reference);
            view.ViewValues.Remove(Name);
            Changed?.Invoke(view, new UpdatablePropertyChangedEventArgs<TEntity, TView, TRefView>(this, (TView)view, old, GetValue(view), PropertyChangeTrigger.None));
            view.RaisePropertyChanged(Name);
        }

        /// <summary>Gives the view's entity this entity (null for none) and makes its child view again; returns it.</summary>
        public TRefView CreateViewFromEntity(TView view, TRefEntity reference)
        {
            var owner = (IView)view;
            object entity = owner.UpdatingEntityObject;
            EntityProperty(entity).SetValue(entity, reference);
            owner.ViewValues.Remove(Name);
            owner.RaisePropertyChanged(Name);
            return GetValue(owner);
        }

        object IPropertyDescriptor.GetValue(object view) => GetValue((IView)view);

        /// <summary>Announces the property's value again on the view.</summary>
        public void RaiseProperty(TView view) => ((IView)view).RaisePropertyChanged(Name);
    }
}

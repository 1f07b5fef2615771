// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<TEntity, TView>:
// the view class as a whole. Its events run for every view of the class: SetDefaultValues on a new entity, Initialized
// when a view gets its entity, Validating when an edit ends (violations in e.BusinessResult keep the edit open),
// Validated after it, PreviewEdit when an edit begins, PreviewDelete and Delete around a view's deletion from its list,
// PropertiesChanged when a view's properties are announced again.
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityInstanceProperty<TEntity, TView> : IEntityInstanceProperty where TEntity : class
    {
        public EntityInstanceProperty()
        {
            EntityInstancePropertyRegistry.Register(typeof(TView), this);
        }

        public event EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<TEntity, TView>> SetDefaultValues;

        public event EventHandler<EntityInstancePropertyInitializedEventArgs<TEntity, TView>> Initialized;

        public event EventHandler<EntityInstancePropertyValidatingEventArgs<TEntity, TView>> Validating;

        public event EventHandler<EntityInstancePropertyValidatedEventArgs<TEntity, TView>> Validated;

        /// <summary>Raised when a view of the class was deleted from its list (by the user or the code, as the list
        /// deletes: <see cref="EntityListProperty{TEntity, TView, TItemEntity, TItemView}.Delete"/>).</summary>
        public event EventHandler<EntityInstancePropertyBaseEventArgs<TEntity, TView>> Delete;

        /// <summary>Raised when a view of the class is about to be deleted from its list (the deletion confirmed), before
        /// it is removed.</summary>
        public event EventHandler<EntityInstancePropertyBaseEventArgs<TEntity, TView>> PreviewDelete;

        /// <summary>Raised when an edit of a view of the class begins, before its entity is copied for the edit (a
        /// handler may load what the edit needs).</summary>
        public event EventHandler<EntityInstancePropertyBaseEventArgs<TEntity, TView>> PreviewEdit;

        /// <summary>Raised when every property of a view of the class was announced again
        /// (<see cref="RaisePropertiesChanged"/>).</summary>
        public event EventHandler<EntityInstancePropertyBaseEventArgs<TEntity, TView>> PropertiesChanged;

        /// <summary>Announces every property of the view again.</summary>
        public void RaisePropertiesChanged(TView view)
        {
            ((IView)view).RaisePropertyChanged(null);
            PropertiesChanged?.Invoke(view, new EntityInstancePropertyBaseEventArgs<TEntity, TView>(view));
        }

        /// <summary>Removes every violation the view holds.</summary>
        public void ClearViolations(TView view)
        {
            (view as ViewBase<TEntity>)?.ClearBusinessResult();
        }

        bool IEntityInstanceProperty.SetDefaultValues(object view, object newEntity)
        {
            var e = new EntityInstancePropertySetDefaultValuesEventArgs<TEntity, TView>((TView)view, (TEntity)newEntity);
            SetDefaultValues?.Invoke(view, e);
            return e.IsRecordable;
        }

        void IEntityInstanceProperty.Initialize(object view, EntityInstancePropertyInitializedTrigger trigger)
        {
            Initialized?.Invoke(view, new EntityInstancePropertyInitializedEventArgs<TEntity, TView>((TView)view, trigger));
        }

        void IEntityInstanceProperty.Delete(object view)
        {
            Delete?.Invoke(view, new EntityInstancePropertyBaseEventArgs<TEntity, TView>((TView)view));
        }

        void IEntityInstanceProperty.PreviewDelete(object view)
        {
            PreviewDelete?.Invoke(view, new EntityInstancePropertyBaseEventArgs<TEntity, TView>((TView)view));
        }

        void IEntityInstanceProperty.PreviewEdit(object view)
        {
            PreviewEdit?.Invoke(view, new EntityInstancePropertyBaseEventArgs<TEntity, TView>((TView)view));
        }

        void IEntityInstanceProperty.Validate(object view, BusinessResult businessResult)
        {
            var validating = new EntityInstancePropertyValidatingEventArgs<TEntity, TView>((TView)view, businessResult);
            Validating?.Invoke(view, validating);
            Validated?.Invoke(view, new EntityInstancePropertyValidatedEventArgs<TEntity, TView>((TView)view, businessResult));
        }
    }
}

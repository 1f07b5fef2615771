// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityListPrimitiveProperty<TEntity, TView, T>:
// an entity property holding a list of values (ids...). Setting it raises ItemsChanging (handlers may cancel or
// replace the list), stores it on the entity and raises ItemsChanged. It is an input property (lookups picking its values
// are initialized per such property).
using System;
using System.Collections.Generic;
using System.Reflection;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityListPrimitiveProperty<TEntity, TView, T> : InputPropertyDescriptor, IInputPropertyDescriptor<IList<T>> where TEntity : class
    {
        public EntityListPrimitiveProperty(string name) : base(name)
        {
        }

        /// <summary>The events (Initialize...) of the lookup module given, for the lookups of this property.</summary>
        public Lanlavik.Windows.Lookups.LookupPropertyEvents<TFilter> GetLookupEvents<TModule, TLookupEntity, TLookupEntityView, TKey, TFilter, TFilterView>(
            Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<TModule, TLookupEntity, TLookupEntityView, TKey, TFilter, TFilterView> lookupModule)
            where TLookupEntity : class where TFilter : class
        {
            return Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<TModule, TLookupEntity, TLookupEntityView, TKey, TFilter, TFilterView>.LookupEvents[this];
        }

        public event EventHandler<PrimitiveItemsChangingEventArgs<T>> ItemsChanging;

        public event EventHandler<PrimitiveItemsChangedEventArgs<T>> ItemsChanged;

        private PropertyInfo EntityProperty(object entity) =>
            entity.GetType().GetProperty(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new MissingMemberException(entity.GetType().FullName, Name);

        public IList<T> GetValue(IView view)
        {
            object entity = view.UpdatingEntityObject;
            return entity == null ? null : (IList<T>)EntityProperty(entity).GetValue(entity);
        }

        public void SetValue(IView view, IList<T> value, PropertyChangeTrigger trigger)
        {
            IList<T> current = GetValue(view);
            var owner = view as UpdatableObjectBase;
            var changing = new PrimitiveItemsChangingEventArgs<T>(owner, current, value);
            ItemsChanging?.Invoke(view, changing);
            if (changing.CancelItems)
            {
                view.RaisePropertyChanged(Name);
                return;
            }
            (view as ViewBase<TEntity>)?.BeginEdit();
            object entity = view.UpdatingEntityObject;
            PropertyInfo property = EntityProperty(entity);
            IList<T> proposed = changing.ProposedItems;
            if (proposed != null && !property.PropertyType.IsInstanceOfType(proposed))
                proposed = new List<T>(proposed);
            property.SetValue(entity, proposed);
            ItemsChanged?.Invoke(view, new PrimitiveItemsChangedEventArgs<T>(owner, current, proposed));
            view.RaisePropertyChanged(Name);
        }

        public override object GetValue(object view) => GetValue((IView)view);
    }
}

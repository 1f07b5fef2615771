// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyDescriptor<TEntity,
// TView, TValue>: the name the views cast their value properties to when they handle a property's changes (the events
// and format settings are UpdatablePropertyBase's).
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public abstract class UpdatablePropertyDescriptor<TEntity, TView, TValue> : UpdatablePropertyBase<TEntity, TView, TValue> where TEntity : class
    {
        protected UpdatablePropertyDescriptor(string name) : base(name)
        {
        }
    }
}

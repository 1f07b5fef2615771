// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ValuePropertyDescriptor<TEntity, TView,
// TValue>: a property of a view holding a value (of the entity or of the view), with the format settings its input
// controls read (see UpdatablePropertyBase).
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public abstract class ValuePropertyDescriptor<TEntity, TView, TValue> : UpdatablePropertyDescriptor<TEntity, TView, TValue> where TEntity : class
    {
        protected ValuePropertyDescriptor(string name) : base(name)
        {
        }
    }
}

// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<TEntity, TView, TValue>:
// a view property read from and written to the entity property of the same name.
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class EntityValueProperty<TEntity, TView, TValue> : ViewBase<TEntity>.EntityValueProperty<TView, TValue> where TEntity : class
    {
        public EntityValueProperty(string name) : base(name)
        {
        }
    }
}

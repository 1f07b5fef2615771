// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ViewValueProperty<TEntity, TView, TValue>:
// a view property whose value the view keeps itself.
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class ViewValueProperty<TEntity, TView, TValue> : ViewBase<TEntity>.ViewValueProperty<TView, TValue> where TEntity : class
    {
        public ViewValueProperty(string name) : base(name)
        {
        }

        public ViewValueProperty(string name, TValue defaultValue) : base(name, defaultValue)
        {
        }

        public ViewValueProperty(string name, ViewPropertyOptions options) : base(name, options)
        {
        }

        public ViewValueProperty(string name, TValue defaultValue, ViewPropertyOptions options) : base(name, defaultValue, options)
        {
        }
    }
}

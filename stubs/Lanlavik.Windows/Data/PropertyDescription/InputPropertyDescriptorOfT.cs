// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptor<TEntity, TView,
// TValue>: an input property of a view of TEntity holding a TValue (the base of the updatable value properties), which a
// view may announce again.
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public abstract class InputPropertyDescriptor<TEntity, TView, TValue> : InputPropertyDescriptor where TEntity : class
    {
        protected InputPropertyDescriptor(string name) : base(name)
        {
        }

        /// <summary>Announces the property's value again on the view.</summary>
        public void RaiseProperty(TView view) => ((IView)view).RaisePropertyChanged(Name);
    }
}

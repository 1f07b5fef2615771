// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ReadOnlyPropertyDescriptor<TEntity, TView,
// TValue>: a property of a view of TEntity whose TValue the view gives (the base of the entity reference properties); its
// control may be loaded only when shown, the handler of LoadingValueOnVisible then loading the value into the view.
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public abstract class ReadOnlyPropertyDescriptor<TEntity, TView, TValue> where TEntity : class
    {
        protected ReadOnlyPropertyDescriptor(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Raised when the control of this property, loaded only when shown, becomes visible: the handler
        /// loads the value into the view.</summary>
        public event EventHandler<LoadingOnVisibleEventArgs<TView>> LoadingValueOnVisible;

        internal bool RaiseLoadingValueOnVisible(TView view)
        {
            var e = new LoadingOnVisibleEventArgs<TView>(view);
            LoadingValueOnVisible?.Invoke(view, e);
            return e.Handled;
        }
    }
}

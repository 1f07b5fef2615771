// Stand-in for the maker's framework classes Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptorEventArgs<TEntity, TView>
// and InputPropertyDescriptorEventArgs<TEntity, TView, TValue>: the base of the events a view class raises about one of its
// views (the view), and of those about one of a view's values (the view and the property's current value).
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class InputPropertyDescriptorEventArgs<TEntity, TView> : EventArgs
    {
        public InputPropertyDescriptorEventArgs(TView entityView)
        {
            EntityView = entityView;
        }

        public TView EntityView { get; }
    }

    public class InputPropertyDescriptorEventArgs<TEntity, TView, TValue> : InputPropertyDescriptorEventArgs<TEntity, TView>
    {
        public InputPropertyDescriptorEventArgs(TView entityView, TValue currentValue) : base(entityView)
        {
            CurrentValue = currentValue;
        }

        public TValue CurrentValue { get; }
    }
}

// Stand-in for the maker's framework classes Lanlavik.Windows.Data.PropertyDescription.InputPropertyDescriptorEventArgs<TEntity, TView>
// and InputPropertyDescriptorEventArgs<TEntity, TView, TValue>: the base of the events a view class raises about one of its
// views (the view), and of those about one of a view's values (the view, the property and its current value).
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

        public InputPropertyDescriptorEventArgs(IPropertyDescriptor property, TView entityView, TValue currentValue) : this(entityView, currentValue)
        {
            Property = property;
        }

        /// <summary>The property the event is about (null where the raiser gives none).</summary>
        public IPropertyDescriptor Property { get; }

        public TValue CurrentValue { get; }
    }
}

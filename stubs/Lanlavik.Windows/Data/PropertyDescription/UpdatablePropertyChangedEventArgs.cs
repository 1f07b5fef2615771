// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs:
// a view property took a new value.
using System;
using Lanlavik.Data;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class UpdatablePropertyChangedEventArgs<TEntity, TView, TValue> : InputPropertyDescriptorEventArgs<TEntity, TView, TValue>
    {
        public UpdatablePropertyChangedEventArgs(IPropertyDescriptor property, TView entityView, TValue oldValue, TValue currentValue, PropertyChangeTrigger trigger)
            : base(property, entityView, currentValue)
        {
            OldValue = oldValue;
            PropertyChangeTrigger = trigger;
        }

        public TValue OldValue { get; }

        /// <summary>The value that was proposed (the value now held).</summary>
        public TValue ProposedValue => CurrentValue;

        public PropertyChangeTrigger PropertyChangeTrigger { get; }

        public BusinessResult BusinessResult { get; } = new BusinessResult();

        /// <summary>Set by a handler that dealt with the change (the handlers after it may leave it).</summary>
        public bool Handled { get; set; }
    }
}

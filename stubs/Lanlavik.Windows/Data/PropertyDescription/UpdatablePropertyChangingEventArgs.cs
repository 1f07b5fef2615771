// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs:
// a view property about to take a new value; handlers may change the proposed value, cancel it or report violations.
using System;
using Lanlavik.Data;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class UpdatablePropertyChangingEventArgs<TEntity, TView, TValue> : InputPropertyDescriptorEventArgs<TEntity, TView, TValue>
    {
        public UpdatablePropertyChangingEventArgs(IPropertyDescriptor property, TView entityView, TValue currentValue, TValue proposedValue, PropertyChangeTrigger trigger)
            : base(property, entityView, currentValue)
        {
            ProposedValue = proposedValue;
            PropertyChangeTrigger = trigger;
        }

        public TValue ProposedValue { get; set; }

        public PropertyChangeTrigger PropertyChangeTrigger { get; }

        /// <summary>Set to keep the current value.</summary>
        public bool CancelValue { get; set; }

        /// <summary>Set when a handler took care of the change itself: the value is not stored.</summary>
        public bool Handled { get; set; }

        /// <summary>Violations of the proposed value; an error rejects it.</summary>
        public BusinessResult BusinessResult { get; } = new BusinessResult();
    }
}

// Stand-in for the maker's framework class Lanlavik.ValueChangingCancelEventArgs: a value about to change, with the value
// before and the one asked for; setting Cancel keeps the value before.
using System.ComponentModel;

namespace Lanlavik
{
    public class ValueChangingCancelEventArgs : CancelEventArgs
    {
        public ValueChangingCancelEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}

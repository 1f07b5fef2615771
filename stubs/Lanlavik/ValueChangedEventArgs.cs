// Stand-in for the maker's framework class Lanlavik.ValueChangedEventArgs: a value that changed, with the value before.
using System;

namespace Lanlavik
{
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}

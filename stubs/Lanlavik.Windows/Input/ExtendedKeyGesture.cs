// Stand-in for the maker's framework class Lanlavik.Windows.Input.ExtendedKeyGesture: a key (with its modifiers) that runs
// a view command, usable as a WPF key gesture.
using System.Windows.Input;

namespace Lanlavik.Windows.Input
{
    public class ExtendedKeyGesture : KeyGesture, IExtendedInputGesture
    {
        public ExtendedKeyGesture(Key key)
            : base(key, ModifierKeys.None, string.Empty)
        {
        }

        public ExtendedKeyGesture(Key key, ModifierKeys modifiers)
            : base(key, modifiers, string.Empty)
        {
        }

        public InputGesture Gesture => this;
    }
}

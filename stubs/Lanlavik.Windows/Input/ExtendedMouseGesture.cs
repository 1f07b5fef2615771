// Stand-in for the maker's framework class Lanlavik.Windows.Input.ExtendedMouseGesture: a mouse action (with its modifiers)
// that runs a command, usable as a WPF mouse gesture.
using System.Windows.Input;

namespace Lanlavik.Windows.Input
{
    public class ExtendedMouseGesture : MouseGesture, IExtendedInputGesture
    {
        public ExtendedMouseGesture(MouseAction mouseAction)
            : base(mouseAction)
        {
        }

        public ExtendedMouseGesture(MouseAction mouseAction, ModifierKeys modifiers)
            : base(mouseAction, modifiers)
        {
        }

        public InputGesture Gesture => this;
    }
}

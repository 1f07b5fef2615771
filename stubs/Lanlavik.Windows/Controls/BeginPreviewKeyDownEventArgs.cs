// Stand-in for the maker's framework class Lanlavik.Windows.Controls.BeginPreviewKeyDownEventArgs (assembly IW.Windows): a
// key pressed in a row of a display data items control, before the control handles it; Handled stops the control's own
// handling of the key.
using System;
using System.Windows.Input;

namespace Lanlavik.Windows.Controls
{
    public class BeginPreviewKeyDownEventArgs : EventArgs
    {
        public BeginPreviewKeyDownEventArgs(KeyEventArgs keyEventArgs)
        {
            KeyEventArgs = keyEventArgs;
        }

        /// <summary>The key event of the control.</summary>
        public KeyEventArgs KeyEventArgs { get; }

        /// <summary>The key pressed.</summary>
        public Key Key => KeyEventArgs.Key;

        /// <summary>Whether the key was handled (the control then does not handle it).</summary>
        public bool Handled
        {
            get { return KeyEventArgs.Handled; }
            set { KeyEventArgs.Handled = value; }
        }
    }
}

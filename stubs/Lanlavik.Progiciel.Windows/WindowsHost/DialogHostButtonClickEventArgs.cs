// Stand-in for the maker's framework class Lanlavik.Windows.Host.DialogHostButtonClickEventArgs: a button of the host's
// dialog was clicked; a handler sets DialogResult to close the dialog with it (None keeps it open).
using System;

namespace Lanlavik.Windows.Host
{
    public class DialogHostButtonClickEventArgs : EventArgs
    {
        public DialogHostButtonClickEventArgs(DialogHostFlags action, DialogResult dialogResult)
        {
            Action = action;
            DialogResult = dialogResult;
        }

        /// <summary>The button clicked.</summary>
        public DialogHostFlags Action { get; }

        public DialogResult DialogResult { get; set; }
    }

    /// <summary>Handles a click on a button of the host's dialog.</summary>
    public delegate void DialogHostButtonClickEventHandler(object sender, DialogHostButtonClickEventArgs e);
}

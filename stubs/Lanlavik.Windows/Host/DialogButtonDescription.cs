// Stand-in for the maker's framework class Lanlavik.Windows.Host.DialogButtonDescription: a button a form adds to the host's
// dialog (which one, its text and icon, whether Enter or Escape clicks it, and the dialog result it closes the window with).
using System.Windows.Media;

namespace Lanlavik.Windows.Host
{
    public class DialogButtonDescription
    {
        public DialogHostFlags Button { get; set; }

        public object Content { get; set; }

        public ImageSource Icon { get; set; }

        /// <summary>Whether Escape clicks the button.</summary>
        public bool IsCancel { get; set; }

        /// <summary>Whether Enter clicks the button.</summary>
        public bool IsDefault { get; set; }

        /// <summary>The window's dialog result the button closes the dialog with (true: accepted, false: cancelled), when
        /// the form gives none; null leaves the dialog open.</summary>
        public bool? WindowDialogResult { get; set; }
    }
}

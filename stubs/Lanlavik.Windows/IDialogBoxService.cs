// Stand-in for the maker's framework interface Lanlavik.Windows.IDialogBoxService: the message boxes of the client as a
// service (DialogBox.DialogBoxService), which a screen's checks are handed so they can be run without showing them.
using System.Windows;

namespace Lanlavik.Windows
{
    public interface IDialogBoxService
    {
        /// <summary>Warns with the message (a resource key or a text).</summary>
        MessageBoxResult Warning(string message);

        /// <summary>Shows the error (a resource key or a text).</summary>
        MessageBoxResult Error(string message);
    }
}

// Stand-in for the maker's framework class Lanlavik.Windows.Host.DialogButtonDescriptionCollection: the buttons a message
// box of the client shows (DialogBox.ShowMessage), in their order.
using System.Collections.ObjectModel;

namespace Lanlavik.Windows.Host
{
    public class DialogButtonDescriptionCollection : Collection<DialogButtonDescription>
    {
    }
}

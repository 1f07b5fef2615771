// Stand-in for the maker's framework class Lanlavik.Windows.Host.DialogButtonDescription: a button a form adds to the host's
// dialog (which one, its text and icon).
using System.Windows.Media;

namespace Lanlavik.Windows.Host
{
    public class DialogButtonDescription
    {
        public DialogHostFlags Button { get; set; }

        public object Content { get; set; }

        public ImageSource Icon { get; set; }
    }
}

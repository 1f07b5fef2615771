// Stand-in for the maker's framework class Lanlavik.Windows.Input.UICommands: the commands of a module's dialog buttons
// (OK and Cancel), which the module's manager executes and its PreviewCommandExecuted handlers may veto.
using System.Windows.Input;

namespace Lanlavik.Windows.Input
{
    public static class UICommands
    {
        public static readonly RoutedUICommand Ok = new RoutedUICommand("OK", "Ok", typeof(UICommands));

        public static readonly ICommand Cancel = new RoutedUICommand("Cancel", "Cancel", typeof(UICommands));
    }
}

// Stand-in for the maker's framework class Lanlavik.Windows.Data.GetCommandBindingsEventArgs: the command bindings of a
// control showing a module, to which the module's handlers add theirs (UIModuleManager.NeedCommandBindings).
using System;
using System.Windows.Input;

namespace Lanlavik.Windows.Data
{
    public class GetCommandBindingsEventArgs : EventArgs
    {
        public GetCommandBindingsEventArgs(CommandBindingCollection commandBindings)
        {
            CommandBindings = commandBindings;
        }

        public CommandBindingCollection CommandBindings { get; }
    }
}

// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.LookupCommands: the lookup field's commands, given an
// element of its list or a manager linking it (see Lookup).
using System.Windows.Input;
using Lanlavik.Windows.Controls;

namespace Lanlavik.Windows.Lookups
{
    public static class LookupCommands
    {
        public static ICommand CommitSelectionCommand => Lookup.CommitSelectionCommand;

        public static ICommand CloseLookupCommand => Lookup.CloseLookupCommand;
    }
}

// Stand-in for the maker's framework class Lanlavik.Windows.Input.ExtendedCommand: the base of the framework's commands (a
// view's command, a delegate command), which can be asked to have the controls bound to them check again whether they run.
using System;
using System.Windows.Input;

namespace Lanlavik.Windows.Input
{
    public abstract class ExtendedCommand : ICommand
    {
        public abstract event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        /// <summary>Has the controls bound to the command ask again whether it can run.</summary>
        public abstract void Refresh();
    }
}

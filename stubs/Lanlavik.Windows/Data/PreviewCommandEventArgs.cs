// Stand-in for the maker's framework class Lanlavik.Windows.Data.PreviewCommandEventArgs: a module command is about to be
// asked whether it can run, or to run; handlers may refuse it (CanExecute false) or take it over (Handled).
using System;
using System.Windows.Input;

namespace Lanlavik.Windows.Data
{
    public class PreviewCommandEventArgs : EventArgs
    {
        public PreviewCommandEventArgs(ICommand command, object parameter)
        {
            Command = command;
            Parameter = parameter;
        }

        public ICommand Command { get; }

        public object Parameter { get; }

        public bool CanExecute { get; set; } = true;

        public bool Handled { get; set; }
    }
}

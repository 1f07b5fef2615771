// Stand-in for the maker's framework class Lanlavik.Windows.Input.ViewCommand: the command of one view, bound in XAML;
// running it calls the view command property's handlers with that view.
using System;
using System.Windows.Input;

namespace Lanlavik.Windows.Input
{
    public class ViewCommand : ExtendedCommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public ViewCommand(string name, Action<object> execute, Func<object, bool> canExecute)
            : this(name, null, execute, canExecute)
        {
        }

        /// <summary>The command of a view.</summary>
        public ViewCommand(string name, object view, Action<object> execute, Func<object, bool> canExecute)
        {
            Name = name;
            View = view;
            _execute = execute;
            _canExecute = canExecute;
        }

        public string Name { get; }

        /// <summary>The view the command runs on; null for a command of no view.</summary>
        public object View { get; }

        public override event EventHandler CanExecuteChanged;

        public override bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        /// <summary>Whether the command may run, without a parameter.</summary>
        public bool CanExecute() => CanExecute(null);

        /// <summary>Runs the command without a parameter.</summary>
        public void Execute() => Execute(null);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Has the controls bound to the command ask again whether it can run.</summary>
        public override void Refresh() => RaiseCanExecuteChanged();
    }
}

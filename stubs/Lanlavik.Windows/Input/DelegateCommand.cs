// Stand-in for the maker's framework class Lanlavik.Windows.Input.DelegateCommand: a command running a method, enabled as
// another method says (always, when none is given); it may carry a name and the type owning it, as routed commands do.
// Refresh asks the controls bound to it to check again whether it can run.
using System;
using System.Windows.Input;

namespace Lanlavik.Windows.Input
{
    public class DelegateCommand : ExtendedCommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public DelegateCommand(Action<object> execute) : this(null, null, execute, (Func<object, bool>)null)
        {
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute) : this(null, null, execute, canExecute)
        {
        }

        public DelegateCommand(string name, Type ownerType, Action<object> execute) : this(name, ownerType, execute, (Func<object, bool>)null)
        {
        }

        public DelegateCommand(string name, Type ownerType, Action<object> execute, Func<object, bool> canExecute)
        {
            Name = name;
            OwnerType = ownerType;
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>A command also run by the gestures given (a key, a mouse action), always enabled.</summary>
        public DelegateCommand(string name, Type ownerType, Action<object> execute, IExtendedInputGesture[] gestures)
            : this(name, ownerType, execute, (Func<object, bool>)null)
        {
            Gestures = gestures ?? new IExtendedInputGesture[0];
        }

        /// <summary>The gestures that run the command.</summary>
        public IExtendedInputGesture[] Gestures { get; protected set; } = new IExtendedInputGesture[0];

        public string Name { get; }

        /// <summary>The command's name, as the screens compare it.</summary>
        public string CommandName => Name;

        public Type OwnerType { get; }

        public override event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public override bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        /// <summary>Asks the controls bound to the command to check again whether it can run.</summary>
        public override void Refresh() => CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>A delegate command of the user interface (a button's or a menu's), with the same behaviour.</summary>
    public class UIDelegateCommand : DelegateCommand
    {
        public UIDelegateCommand(string name, Type ownerType, Action<object> execute) : base(name, ownerType, execute)
        {
        }

        public UIDelegateCommand(string name, Type ownerType, Action<object> execute, Func<object, bool> canExecute)
            : base(name, ownerType, execute, canExecute)
        {
        }

        /// <summary>A command also run by the gestures given (a key, a mouse action).</summary>
        public UIDelegateCommand(string name, Type ownerType, Action<object> execute, Func<object, bool> canExecute, params IExtendedInputGesture[] gestures)
            : base(name, ownerType, execute, canExecute)
        {
            Gestures = gestures ?? new IExtendedInputGesture[0];
        }
    }
}

namespace Lanlavik.Windows.Input
{
    /// <summary>A delegate command whose parameter is of a given type (a parameter of another type runs it with the type's
    /// default value).</summary>
    public class DelegateCommand<T> : DelegateCommand
    {
        public DelegateCommand(Action<T> execute)
            : base(parameter => execute(parameter is T value ? value : default(T)))
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
            : base(parameter => execute(parameter is T value ? value : default(T)),
                   parameter => canExecute == null || canExecute(parameter is T value ? value : default(T)))
        {
        }
    }
}

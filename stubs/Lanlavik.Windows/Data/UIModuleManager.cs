// Stand-in for the maker's framework class Lanlavik.Windows.Data.UIModuleManager: runs the standard commands of a module
// (save, load, append, delete, cancel, refresh). A command first goes through PreviewCommandCanExecute /
// PreviewCommandExecuted (where handlers may refuse or take it over); save and load then raise SaveExecuted /
// LoadExecuted when handlers are registered, else do the default work (SaveExecutedDefault / LoadExecutedDefault);
// AfterSaveExecuted follows a successful save. A control registered as showing the module gets the command bindings
// its handlers give (NeedCommandBindings).
using System;
using System.Windows.Input;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data
{
    public class UIModuleManager
    {
        public static readonly UIModuleCommand SaveCommand = new UIModuleCommand("Save", "Save", typeof(UIModuleManager));
        public static readonly UIModuleCommand LoadCommand = new UIModuleCommand("Load", "Load", typeof(UIModuleManager));
        public static readonly UIModuleCommand AppendCommand = new UIModuleCommand("Append", "Append", typeof(UIModuleManager));
        public static readonly UIModuleCommand DeleteCommand = new UIModuleCommand("Delete", "Delete", typeof(UIModuleManager));
        public static readonly UIModuleCommand CancelCommand = new UIModuleCommand("Cancel", "Cancel", typeof(UIModuleManager));
        public static readonly UIModuleCommand RefreshCommand = new UIModuleCommand("Refresh", "Refresh", typeof(UIModuleManager));

        private IModuleOperations _module;

        internal UIModuleManager(IModuleOperations module)
        {
            _module = module;
        }

        /// <summary>A manager made before its module (a list or item module's own kind of manager), which the module
        /// then takes.</summary>
        protected UIModuleManager()
        {
        }

        internal void Attach(IModuleOperations module) => _module = module;

        public event EventHandler<ExecutedEventArgs> SaveExecuted;

        public event EventHandler<ExecutedEventArgs> AfterSaveExecuted;

        public event EventHandler<ExecutedEventArgs> LoadExecuted;

        public event EventHandler<ExecutedEventArgs> RefreshExecuted;

        public event EventHandler<PreviewCommandEventArgs> PreviewCommandCanExecute;

        public event EventHandler<PreviewCommandEventArgs> PreviewCommandExecuted;

        public event EventHandler<FormatStateEventArgs> LoadFormatState;

        /// <summary>The layout of the module's form is being saved: a handler may change it or give another.</summary>
        public event EventHandler<FormatStateEventArgs> SaveFormatState;

        /// <summary>A control showing the module is registered: handlers add the command bindings it is to have.</summary>
        public event EventHandler<GetCommandBindingsEventArgs> NeedCommandBindings;

        /// <summary>The violations of the last default save or load.</summary>
        public BusinessResult LastBusinessResult { get; private set; } = new BusinessResult();

        /// <summary>The default save: ends the module's open edits, validating them. True when valid.</summary>
        public bool SaveExecutedDefault(object sender)
        {
            LastBusinessResult = _module.SaveDefault();
            return LastBusinessResult.IsSuccess;
        }

        /// <summary>The default save, asked without a sender.</summary>
        public bool SaveExecutedDefault()
        {
            return SaveExecutedDefault(null);
        }

        /// <summary>The default load: drops the open edits and loads the data again. True when it loaded.</summary>
        public bool LoadExecutedDefault(object sender)
        {
            LastBusinessResult = _module.LoadDefault();
            return LastBusinessResult.IsSuccess;
        }

        private readonly System.Collections.Generic.List<System.WeakReference<System.Windows.FrameworkElement>> _userInterfaces =
            new System.Collections.Generic.List<System.WeakReference<System.Windows.FrameworkElement>>();

        /// <summary>Registers a control showing the module beside its form (a filter in the ribbon...).</summary>
        public void RegisterUserInterface(System.Windows.FrameworkElement userInterface)
        {
            if (userInterface == null)
                return;
            _userInterfaces.Add(new System.WeakReference<System.Windows.FrameworkElement>(userInterface));
            NeedCommandBindings?.Invoke(this, new GetCommandBindingsEventArgs(userInterface.CommandBindings));
        }

        /// <summary>The controls registered that are still alive.</summary>
        public System.Collections.Generic.IEnumerable<System.Windows.FrameworkElement> UserInterfaces
        {
            get
            {
                foreach (System.WeakReference<System.Windows.FrameworkElement> reference in _userInterfaces)
                    if (reference.TryGetTarget(out System.Windows.FrameworkElement element))
                        yield return element;
            }
        }

        /// <summary>Adds a new item to the module (an item module's new current entity, its default values set and its edit
        /// begun as an addition). True when one was added.</summary>
        public bool Add()
        {
            return _module != null && _module.AddDefault();
        }

        /// <summary>The default append: adds a new item to the list view given (its edit begun as an addition) and makes it
        /// current. True when an item was added.</summary>
        public bool AppendExecutedDefault(object list)
        {
            if (!(list is IEditableListView listView))
                return false;
            return listView.AddNew() != null;
        }

        /// <summary>The default delete: removes from the list view given its selected items (the current one when none is
        /// selected); the module's save then deletes their entities. True when an item was removed.</summary>
        public bool DeleteExecutedDefault(object list)
        {
            return list is IEditableListView listView && listView.RemoveSelected();
        }

        /// <summary>The default cancel: the list view given cancels its edit (the items being added leave it, the others'
        /// edits are cancelled). True when it was a list view.</summary>
        public bool CancelExecutedDefault(object list)
        {
            if (!(list is IEditableListView listView))
                return false;
            listView.CancelEdit();
            return true;
        }

        public bool CanExecute(ICommand command, object parameter)
        {
            var e = new PreviewCommandEventArgs(command, parameter);
            PreviewCommandCanExecute?.Invoke(this, e);
            return e.CanExecute;
        }

        /// <summary>Runs a standard command. True when it ran and succeeded.</summary>
        public bool Execute(ICommand command, object parameter)
        {
            if (!CanExecute(command, parameter))
                return false;
            var preview = new PreviewCommandEventArgs(command, parameter);
            PreviewCommandExecuted?.Invoke(this, preview);
            if (preview.Handled || !preview.CanExecute)
                return preview.Handled;

            if (command == SaveCommand)
            {
                bool saved = Raise(SaveExecuted, () => SaveExecutedDefault(this), parameter);
                if (saved)
                    AfterSaveExecuted?.Invoke(this, new ExecutedEventArgs { Parameter = parameter });
                return saved;
            }
            if (command == LoadCommand)
                return Raise(LoadExecuted, () => LoadExecutedDefault(this), parameter);
            if (command == RefreshCommand)
                return Raise(RefreshExecuted, () => LoadExecutedDefault(this), parameter);
            return true;
        }

        /// <summary>Loads the saved layout of the module's form through the LoadFormatState handlers.</summary>
        public void RaiseLoadFormatState(MainFormatState mainFormatState)
        {
            LoadFormatState?.Invoke(this, new FormatStateEventArgs(mainFormatState));
        }

        /// <summary>The layout of the module's form to save, as the SaveFormatState handlers leave it.</summary>
        public MainFormatState RaiseSaveFormatState(MainFormatState mainFormatState)
        {
            var e = new FormatStateEventArgs(mainFormatState);
            SaveFormatState?.Invoke(this, e);
            return e.MainFormatState;
        }

        private bool Raise(EventHandler<ExecutedEventArgs> handlers, Func<bool> byDefault, object parameter)
        {
            if (handlers == null)
                return byDefault();
            var e = new ExecutedEventArgs { Parameter = parameter };
            handlers(this, e);
            return e.Success;
        }
    }

    /// <summary>A standard command of the modules, run on the element that has the focus when no target is given.</summary>
    public class UIModuleCommand : RoutedUICommand
    {
        public UIModuleCommand(string text, string name, Type ownerType) : base(text, name, ownerType)
        {
        }

        /// <summary>Runs the command with that parameter on the element that has the keyboard focus.</summary>
        public void Execute(object parameter) => Execute(parameter, Keyboard.FocusedElement);
    }
}

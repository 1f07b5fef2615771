// Stand-in for the maker's framework class Lanlavik.Windows.Controls.Lookup (assembly IW.Windows): the field choosing a value among a list.
// The content of its list (a picker of the screen's own) commits the values chosen and closes the list through the
// lookup's commands, given itself as parameter: the commands act on the lookup holding it.
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.Windows.Controls
{
    public class Lookup : ComboBox
    {
        /// <summary>Opens the list of the lookup given as parameter.</summary>
        public static ICommand ShowLookupCommand { get; } = new ShowCommand();

        /// <summary>Takes the values chosen in the list of the lookup holding the parameter (raises <see cref="Commited"/>).</summary>
        public static ICommand CommitSelectionCommand { get; } = new HolderCommand(lookup => lookup.Commited?.Invoke(lookup, EventArgs.Empty));

        /// <summary>Closes the list of the lookup holding the parameter.</summary>
        public static ICommand CloseLookupCommand { get; } = new HolderCommand(lookup => lookup.IsDropDownOpen = false);

        /// <summary>Raised when the content of the list commits the values chosen.</summary>
        public event EventHandler Commited;

        /// <summary>Raised when the list closes.</summary>
        public event EventHandler Closed
        {
            add { DropDownClosed += value; }
            remove { DropDownClosed -= value; }
        }

        /// <summary>The keys of the values chosen: the selected value alone (empty when none is chosen).</summary>
        public System.Collections.IList SelectedKeys => SelectedValue == null ? new object[0] : new[] { SelectedValue };

        public static readonly System.Windows.DependencyProperty ValueProperty =
            System.Windows.DependencyProperty.Register("Value", typeof(object), typeof(Lookup),
                new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((Lookup)d).SelectedValue = e.NewValue));

        /// <summary>The value chosen (bound to the module's value): setting it selects it in the list.</summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>Whether the text typed is completed from the list (no completion: the field's text is not editable).</summary>
        public LookupMode Mode
        {
            get { return IsEditable ? LookupMode.Completion : LookupMode.NoCompletion; }
            set { IsEditable = value == LookupMode.Completion; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Value = SelectedValue;
        }

        /// <summary>The key of the value chosen (the list's selected value); null when none is chosen.</summary>
        public object SelectedKey
        {
            get { return SelectedValue; }
            set { SelectedValue = value; }
        }

        /// <summary>The lookup the element is in (the element itself when it is one, the field a manager links when it is one);
        /// null when none holds it.</summary>
        public static Lookup FindHolder(object element)
        {
            if (element is Lanlavik.Windows.Lookups.Managers.ILookupManagerProvider provider)
                return provider.Manager?.Lookup;
            var current = element as System.Windows.DependencyObject;
            while (current != null)
            {
                if (current is Lookup lookup)
                    return lookup;
                System.Windows.DependencyObject parent = System.Windows.LogicalTreeHelper.GetParent(current);
                if (parent == null && (current is System.Windows.Media.Visual || current is System.Windows.Media.Media3D.Visual3D))
                    parent = System.Windows.Media.VisualTreeHelper.GetParent(current);
                if (parent == null && current is System.Windows.FrameworkElement element2)
                    parent = element2.TemplatedParent ?? (element2.Parent as System.Windows.Controls.Primitives.Popup)?.PlacementTarget;
                current = parent;
            }
            return null;
        }

        /// <summary>A command acting on the lookup holding its parameter.</summary>
        private sealed class HolderCommand : ICommand
        {
            private readonly Action<Lookup> _action;

            public HolderCommand(Action<Lookup> action)
            {
                _action = action;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter) => FindHolder(parameter) != null;

            public void Execute(object parameter)
            {
                Lookup lookup = FindHolder(parameter);
                if (lookup != null)
                    _action(lookup);
            }
        }

        private sealed class ShowCommand : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter) => parameter is Lookup lookup && lookup.IsEnabled;

            public void Execute(object parameter)
            {
                if (parameter is Lookup lookup && lookup.IsEnabled)
                {
                    lookup.Focus();
                    lookup.IsDropDownOpen = true;
                }
            }
        }
    }
}

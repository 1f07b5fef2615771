// Stand-in for the maker's framework class Lanlavik.Windows.Controls.Lookup (assembly IW.Windows): the field choosing a value among a list.
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lanlavik.Windows.Controls
{
    public class Lookup : ComboBox
    {
        /// <summary>Opens the list of the lookup given as parameter.</summary>
        public static ICommand ShowLookupCommand { get; } = new ShowCommand();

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

/*
 * A lookup popup that lists line styles and passes the choice to its owning lookup. A click on an
 * entry marks that item selected, commits the selection and closes the lookup. A change of the
 * list selection only updates the IsSelected flags of the added and removed item views before
 * committing.
 */
namespace Lanlavik.PV.Core.Map.Representation
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.ComponentModel;

    using Lanlavik.Windows;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Common.Map.Representation;

    /// <summary>
    /// Interaction logic for PVLineStylePickerUserControl.xaml
    /// </summary>
    [Browsable(false)]
    internal partial class PVLineStylePickerUserControl : UILookupContainer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PVLineStylePickerUserControl()
        {
            this.InitializeComponent();
        }

        #region Lookup

        protected override LookupUIMode Mode
        {
            get { return LookupUIMode.Open; }
        }

        public PVLineStyleValueLookupModule Module
        {
            // Yields null whenever the DataContext is not a PVLineStyleValueLookupModule.
            get { return this.DataContext as PVLineStyleValueLookupModule; }
        }

        #endregion

        private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (sender as StackPanel).DataContext as EntityViewBase<ValueEntity<PVLineStyle>>;

            // The clicked row's view is marked selected before the commit command runs.
            item.IsSelected = true;

            // The commit runs before the close command, so the choice is passed on while the
            // lookup is still open.
            Lookup.CommitSelectionCommand.Execute(this);
            Lookup.CloseLookupCommand.Execute(this);

            e.Handled = true;
            // Asks WPF to re-query the CanExecute state of commands now that the selection has
            // changed.
            CommandManager.InvalidateRequerySuggested();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes items, such as clearing the selection, returns without
            // deselecting anything or committing.
            if (e.AddedItems.Count == 0 && e.RemovedItems.Count > 0)
                return;

            foreach (EntityViewBase<ValueEntity<PVLineStyle>> res in e.AddedItems)
            {
                res.IsSelected = true;
            }

            foreach (EntityViewBase<ValueEntity<PVLineStyle>> res in e.RemovedItems)
            {
                res.IsSelected = false;
            }

            Lookup.CommitSelectionCommand.Execute(this);
        }
    }
}

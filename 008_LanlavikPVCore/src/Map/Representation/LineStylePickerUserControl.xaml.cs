/*
 * Presents the line-style lookup list and turns user clicks into lookup commands. A click on an
 * item marks its view selected, commits the selection and closes the lookup, while a list
 * selection change copies the added and removed items onto their views before committing. The
 * separate no-contour element sets the module's selected style to LINESTYLE_NULL and closes the
 * lookup. That element is hidden on load when the lookup's Tag is "HideNoContour". The module is
 * whatever LineStyleValueLookupModule is set as DataContext.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common.Map;
using Lanlavik.IC.Core.Representation;

namespace Lanlavik.PV.Core.Map.Representation
{
    [Browsable(false)]
    internal partial class LineStylePickerUserControl : UILookupContainer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LineStylePickerUserControl"/> class.
        /// </summary>
        public LineStylePickerUserControl(): base() 
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(LineStylePickerUserControl_Loaded);
        }
        #endregion

        private void LineStylePickerUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if Tag holds a non-string value; a null Tag compares unequal and
            // leaves the element visible.
            if ((string)Lookup.Tag == "HideNoContour")
            {
                noContour.Visibility = Visibility.Collapsed;
            }
        }

		protected override LookupUIMode Mode
        {
			get
            {
				// The mode is fixed to Auto for this picker.
				return LookupUIMode.Auto;
			}
		}
		
		#region Properties

        public LineStyleValueLookupModule Module
        {
            get 
            { 
                return DataContext as LineStyleValueLookupModule; 
            }
        }

		#endregion

        private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((sender as StackPanel).DataContext as EntityViewBase<ValueEntity<LineStyle>>).IsSelected = true;
            // The selection is committed before closing so that the flagged item is taken as the
            // lookup's value.
            Lookup.CommitSelectionCommand.Execute(this);
            Lookup.CloseLookupCommand.Execute(this);
            e.Handled = true;
            // Forces WPF to re-evaluate command CanExecute states now that the selection changed.
            CommandManager.InvalidateRequerySuggested();
        }


        /// <summary>
        /// Handles the SelectionChanged event of the selector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes items, such as clearing the list, is ignored so it
            // neither deselects views nor commits an empty selection.
            if (e.AddedItems.Count == 0 && e.RemovedItems.Count > 0)
            {
                return;
            }
            foreach (EntityViewBase<ValueEntity<LineStyle>> addedItem in e.AddedItems)
            {
                addedItem.IsSelected = true;
            }
            foreach (EntityViewBase<ValueEntity<LineStyle>> removedItem in e.RemovedItems)
            {
                removedItem.IsSelected = false;
            }
            Lookup.CommitSelectionCommand.Execute(this);
        }

        private void NoContour_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Goes through the module setter, which flags the matching item and commits, before
            // the lookup is closed.
            Module.SelectedLineStyle = LineStyle.LINESTYLE_NULL;
            Lookup.CloseLookupCommand.Execute(this);
        }
    }
}

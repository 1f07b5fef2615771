/*
 * Sets up a user control whose grid lists its items sorted by Name in ascending order once the
 * control has loaded, and exposes its data context as an InputFertiModule.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Lanlavik.Windows;
using rights = Lanlavik.Rights;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using utils = Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
	#region EffluentStockCheckControl class
	public partial class EffluentStockCheckControl : UIControl
	{
        public EffluentStockCheckControl()
		{
			InitializeComponent();
            // The sort is applied from the Loaded handler, so it runs each time the control is
            // loaded and not only at construction.
            Loaded += EffluentStockCheckControl_Loaded;
		}

        private void EffluentStockCheckControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitEffluentStockDataGridSort();
        }

	    /// <summary>
	    /// Clearing first means a repeated Loaded event replaces the Name sort instead of stacking
	    /// duplicate descriptions.
	    /// </summary>
	    private void InitEffluentStockDataGridSort()
	    {
	        // clearing the sort descriptions
	        xEffluentStockDataGrid.Items.SortDescriptions.Clear();
            // adding the sort descriptions
            xEffluentStockDataGrid.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }


		/// <summary>
		/// Returns the Module as InputFertiModule type
		/// </summary>
		public InputFertiModule Module
		{
			// Null when the data context is unset or of another type.
			get { return DataContext as InputFertiModule; }
		}
	}
	#endregion
}

/*
 * Handles double-clicks in the action summary grid. A click is traced up to its grid row, and the
 * input plot module is taken from the DataContext or, failing that, from the clicked action. When
 * that module has an action right other than None and a current item, the action update modal
 * opens.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Action;

namespace Lanlavik.PV.Core.Parcels.Plot.TabItemControl
{
    /// <summary>
    /// Logique d'interaction pour ActionTabContent.xaml
    /// </summary>
	public partial class ActionTabContent : Lanlavik.Windows.UIControl
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ActionTabContent()
		{
			// This call is required by the Designer.
			InitializeComponent();

			// Wired once at construction. Clicks that resolve to no row are ignored by the null
			// test in the handler.
			xSummaryDataGrid.MouseDoubleClick += SummaryDataGrid_MouseDoubleClick;
		}

        /// <summary>
        /// Get Module
        /// </summary>
        public InputPlotModule Module => DataContext as InputPlotModule;

        /// <summary>
        /// Double click summary data grid 2
        /// </summary>
        /// <param name="sender">Source</param>
        /// <param name="e">eventArgs</param>
        private void SummaryDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGridRow = VisualHelper.SearchInVisualTree<Microsoft.Windows.Controls.DataGridRow>(e.OriginalSource);
            // Only rows bound to an ActionView are handled; any other row item type does nothing.
            if (dataGridRow != null && dataGridRow.Item is Action.InputAction.ActionView)
            {
                // Module uses as, so it is null when the DataContext is not an InputPlotModule; in
                // that case the clicked action's own module is the fallback.
                var module = Module ?? (dataGridRow.Item as Action.InputAction.ActionView).Module as InputPlotModule;
                if (module != null
                    && module.ActionRightType != RightType.None
                    && module.CurrentItems.CurrentItem != null)
                {
                    // The test above checks the module's CurrentItems.CurrentItem, not the clicked
                    // row itself.
                    module.ActionModalExecute(ActionModes.Update, new Action.ActionModalHelper.UpdateActionModalHelper<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>(), OperationKinds.None, null);
                }
            }
        }
	}
}

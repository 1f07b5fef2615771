using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// The members of the plot screen's module that its other parts and its form use and declare nowhere: the symbol
	/// of the plot unit, the process starter of the links, how the screen was opened, the delete request message, the
	/// bold font of the selected plots in the list of associable plots, and the grouped entry command.
	/// </summary>
	public partial class InputPlotModule
	{
		/// <summary>
		/// Symbol of the plot surface unit (the headers of the grid show it).
		/// </summary>
		public string PlotUnitSymbol => PlotUnit?.Symbol;

		/// <summary>
		/// Starts the processes the screen opens (the links of the diagnoses' results).
		/// </summary>
		public IProcessHelper ProcessHelper { get; set; } = new ProcessHelper();

		/// <summary>
		/// True when the screen was opened from the PAC ribbon (on its PAC tab).
		/// </summary>
		public bool IsLaunchedFromRibbonPAC { get; set; }

		/// <summary>
		/// True while the plots are reloaded from the islet screen (no Spotifarm sender is made then).
		/// </summary>
		public bool IsReloadingFromIslet { get; set; }

		/// <summary>
		/// The grouped entry command of the selected plots (its parameter is the <see cref="GroupedPlotInfoLevel"/>).
		/// </summary>
		public ViewCommand InputGroupedPlotCommand => GetValue<ViewCommand>(InputGroupedPlotCommandProperty);

		/// <summary>
		/// The message asking to confirm the deletion of the plots, given by the plots' delete manager.
		/// </summary>
		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<PlotView> e)
		{
			e.Message = new PlotDeleteManager(this).GetDeleteRequestMessage(false);
		}

		/// <summary>
		/// The selected plots are shown in bold in the list of associable plots, the others in normal weight.
		/// </summary>
		private void SetAssociableFontWeight()
		{
			foreach (PlotView item in CurrentItems)
			{
				item.AssociableFontWeight = CurrentItems.SelectedItems.Contains(item) ? FontWeights.Bold : FontWeights.Normal;
			}
		}

		/// <summary>
		/// Saves the screen, opens the grouped entry of the selected plots at the level given, and once it is validated
		/// reloads the plots, keeping the selection and showing the plots it added.
		/// </summary>
		private static void InputGroupedPlotCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			if (!e.EntityView.Save(false))
				return;

			GroupedPlotFilter groupedPlotFilter = ComputeGroupedPlotFilter(e);
			InputGroupedPlotForm inputGroupedPlotForm = new InputGroupedPlotForm(groupedPlotFilter);
			inputGroupedPlotForm.Title = CalculateInputGroupedPlotTitle(groupedPlotFilter.InfoLevel, e.EntityView.CurrentItems.SelectedItems, e.EntityView.PlotUnitSymbol);
			if (inputGroupedPlotForm.ShowDialog(DialogHostButton.OKCancel) == DialogResult.OK)
			{
				e.EntityView.ReloadPlots(new HashSet<Guid>(groupedPlotFilter.SelectedIds), new HashSet<Guid>(inputGroupedPlotForm.GetAddedPlotsIds()));
			}
		}
	}
}

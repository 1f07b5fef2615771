/*
 * Binds the harvest report document kind to a plot selection printing module. The constructor sets
 * the kind on itself, copies it to the given selection module, and then keeps that module.
 */
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing;

namespace Lanlavik.PV.Core.Printing.HarvestReport
{
	public class HarvestReportPrintingModule : PlotSelectionPrintingModule
	{
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public HarvestReportPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
		{
			this.DocumentKind = DocumentKinds.HarvestReport;
			selectedPlotPrintingModule.DocumentKind = this.DocumentKind;
			this.SelectedPlotPrintingModule = selectedPlotPrintingModule;
		}

		#endregion Constructor
	}
}

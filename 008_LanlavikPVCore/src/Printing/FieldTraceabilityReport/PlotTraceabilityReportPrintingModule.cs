namespace Lanlavik.PV.Core.Printing.FieldTraceabilityReport
{
    using Lanlavik.PV.Common.Printing;
    #region Inherited classes

    /// <summary>
    /// Represent the plot traceability module
    /// </summary>
    public class PlotTraceabilityReportPrintingModule
		: PlotSelectionPrintingModule
	{
		/// <summary>
		/// Constructor with data
		/// </summary>
        /// <param name="selectedPlotPrintingModule">The module concerning the selection of plots (Selected plots)</param>
		public PlotTraceabilityReportPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
		{
            // The selection module is given the same document kind so both work with the
            // traceability report.
            this.DocumentKind = DocumentKinds.PlotTraceabilityReport;
            selectedPlotPrintingModule.DocumentKind = this.DocumentKind;
			// Kept so the base module can reach the plot selection.
			this.SelectedPlotPrintingModule = selectedPlotPrintingModule;
		}
	}
	#endregion
}

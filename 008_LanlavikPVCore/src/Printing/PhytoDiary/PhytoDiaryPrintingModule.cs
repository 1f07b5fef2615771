/*
 * Sets up a plot-selection printing module for the PhytoDiary document kind and stores the
 * selection module it is given.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing.PhytoDiary
{
    public class PhytoDiaryPrintingModule : PlotSelectionPrintingModule
    {
        #region Constructor
        public PhytoDiaryPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            DocumentKind = DocumentKinds.PhytoDiary;
            // Keeps the selection module's document kind equal to this module's kind.
            selectedPlotPrintingModule.DocumentKind = this.DocumentKind;
            this.SelectedPlotPrintingModule = selectedPlotPrintingModule;
        }
        #endregion
    }
}

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Core.Printing.FertilizationComparison
{
    /// <summary>
    /// This class represents the module for <see cref="FertilizationComparisonPrintingForm"/> form.
    /// </summary>
    public class FertilizationComparisonPrintingModule : PlotSelectionPrintingModule
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FertilizationComparisonPrintingModule"/> class.
        /// </summary>
        public FertilizationComparisonPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            // Assigned first because the DocumentCode line below writes through this property.
            SelectedPlotPrintingModule = selectedPlotPrintingModule;
            DocumentKind = DocumentKinds.CWF14eP;
            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            // The code is fixed here rather than looked up on document change, since this module
            // has no document id handler.
            SelectedPlotPrintingModule.DocumentCode = DocumentCodes.CWF14eP.StringValueOf();
        }
        #endregion
    }
}

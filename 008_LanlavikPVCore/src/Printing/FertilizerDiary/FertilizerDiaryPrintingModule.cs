using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Core.Printing.FertilizerDiary
{
    /// <summary>
    /// This class represents the module for <see cref="FertilizerDiaryPrintingForm"/> form.
    /// </summary>
    public class FertilizerDiaryPrintingModule : PlotSelectionPrintingModule
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the  <see cref="FertilizerDiaryPrintingModule"/> class.
        /// </summary>
        public FertilizerDiaryPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            // Unlike the summary module, changing the document here does not reload the plot
            // selection.
            DocumentKind = DocumentKinds.FarmFertilizerLog;
            // The plot module takes the same kind so its selection matches the farm fertilizer
            // log.
            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;
         }
        #endregion
    }
}

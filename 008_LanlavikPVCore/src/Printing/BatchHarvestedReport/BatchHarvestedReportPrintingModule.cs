using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Printing.BatchHarvestedReport
{
    /// <summary>Module de l'impression des rapports "Lot récolté"</summary>
    public class BatchHarvestedReportPrintingModule : PlotSelectionPrintingModule
    {
        /// <summary>
        /// Constructeur du module de l'impression des rapports "Lot récolté".
        /// </summary>
        /// <param name="selectedPlotPrintingModule">Le module de l'onglet "Parcelle".</param>
        public BatchHarvestedReportPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            this.DocumentKind = DocumentKinds.BATCH_HARVESTED_REPORT;
            selectedPlotPrintingModule.DocumentKind = this.DocumentKind;
            this.SelectedPlotPrintingModule = selectedPlotPrintingModule;
        }
    }
}

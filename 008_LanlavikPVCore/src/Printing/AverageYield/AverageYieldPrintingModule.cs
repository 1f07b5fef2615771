using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Printing.AverageYield
{
    /// <summary> Module de l'impression averageYieldPrintingModule</summary>
    public class AverageYieldPrintingModule : PlotSelectionPrintingModule
    {
        /// <summary>
        /// Constructeur du module de l'impression averageYieldPrintingModule
        /// </summary>
        /// <param name="selectedPlotPrintingModule">Le module de l'onglet "Parcelle".</param>
        public AverageYieldPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            this.DocumentKind = DocumentKinds.AVERAGE_YIELD;
            selectedPlotPrintingModule.DocumentKind = this.DocumentKind;
            this.SelectedPlotPrintingModule = selectedPlotPrintingModule;
        }
    }
}

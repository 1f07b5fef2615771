/*
 * Fixes the printed document kind to FINAL_TREATMENT_DECLARATION and applies the same kind to the
 * plot-selection module it is built from.
 */
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Printing.ActiveSubstance
{
    /// <summary>Module de l'impression ActiveSubstancePrintingModule</summary>
    public class ActiveSubstancePrintingModule : PlotSelectionPrintingModule
    {
        /// <summary>
        /// Constructeur du module de l'impression ActiveSubstancePrintingModule.
        /// </summary>
        /// <param name="selectedPlotPrintingModule">Le module de l'onglet "Parcelle".</param>
        public ActiveSubstancePrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            this.DocumentKind = DocumentKinds.FINAL_TREATMENT_DECLARATION;
            // Copied onto the plot module so that both modules describe the same document.
            selectedPlotPrintingModule.DocumentKind = this.DocumentKind;
            // Stored after the kind is set, so the kept module already carries it.
            this.SelectedPlotPrintingModule = selectedPlotPrintingModule;
        }
    }
}

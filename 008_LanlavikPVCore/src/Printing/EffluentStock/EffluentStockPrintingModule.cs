/*
 * Sets up printing of the farm-level effluent stock document for the selected farms. The
 * constructor fixes the document kind, copies it to the farm selection module, and then attaches
 * that module to the base class, so both work on the same kind.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Printing.EffluentStock
{
    /// <summary>Contrôleurs du stock d'effluents.</summary>
    public class EffluentStockPrintingModule : FarmSelectionPrintingModule
    {
        /// <summary>Nouvelle instance de la boîte de dialogue d'impression du stock d'effluents</summary>
        /// <param name="selectedFarmPrintingModule">Exploitations sélectionnées.</param>
        public EffluentStockPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
            : base()
        {
            DocumentKind = DocumentKinds.EffluentStockExploitation;
            // The selection module gets the same kind, so its farm list matches this document.
            selectedFarmPrintingModule.DocumentKind = DocumentKind;
            this.SelectedFarmPrintingModule = selectedFarmPrintingModule;
        }
    }

}

/*
 * Sets up a farm-selection printing of average livestock. The constructor stamps the
 * average-livestock document kind on both this module and the given selected-farm module, then
 * keeps that module.
 */
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Core.Printing.AverageLivestock
{
    /// <summary>
    /// Module d'impression des moyennes de cheptel
    /// </summary>
    public class AverageLivestockPrintingModule : FarmSelectionPrintingModule
    {
        #region Constructors

        public AverageLivestockPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
        {
            DocumentKind = DocumentKinds.AverageLivestockPrinting;
            selectedFarmPrintingModule.DocumentKind = DocumentKind;
            SelectedFarmPrintingModule = selectedFarmPrintingModule;
        }

        #endregion
    } // AverageLivestockPrintingModule
}

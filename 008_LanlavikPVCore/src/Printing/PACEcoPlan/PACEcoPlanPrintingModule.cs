using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing.PACEcoPlan
{
    /// <summary>
    /// Print window PACEcoPlan
    /// </summary>
    public class PACEcoPlanPrintingModule : FarmSelectionPrintingModule
    {
        #region Constructors

        /// <summary>
        /// Constructor of the class <see cref="PACEcoPlanPrintingModule"/>
        /// </summary>
        /// <param name="selectedFarmPrintingModule"></param>
        public PACEcoPlanPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
        {
            // DocumentKind is set before being copied so the farm selection module and this module
            // print the same document kind.
            DocumentKind = DocumentKinds.PACEcoPlan;
            selectedFarmPrintingModule.DocumentKind = DocumentKind;
            SelectedFarmPrintingModule = selectedFarmPrintingModule;
        }
        #endregion
    }
}

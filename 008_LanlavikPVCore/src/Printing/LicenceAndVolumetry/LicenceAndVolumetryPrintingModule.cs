/*
 * Sets up a harvest-year printing module for the NvLicence document kind and wires in the
 * selection module passed to it.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Printing.HarvestYearSelection;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing.LicenceAndVolumetry
{
    public class LicenceAndVolumetryPrintingModule : HarvestYearSelectionPrintingModule
    {
        #region Constructor
        public LicenceAndVolumetryPrintingModule(SelectedHarvestYearPrintingModule selectedHarvestYearPrintingModule)
        {
            DocumentKind = DocumentKinds.NvLicence;
            // Copies the kind onto the selection module, so both modules report the same document.
            selectedHarvestYearPrintingModule.DocumentKind = this.DocumentKind;
            this.SelectedHarvestYearPrintingModule = selectedHarvestYearPrintingModule;
        }
        #endregion
    }
}

/*
 * Sets up the crop association grid. The crop lookup column header is a localized string formatted
 * with the application name. Every PreviousDataValueCopying event raised by the grid is marked
 * handled.
 */
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Import.Control
{
    public partial class CropAssoControl : UIControl
    {
        public CropAssoControl()
        {
            this.InitializeComponent();
            this.xLookupCropColumn.Header = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.CropBellatroPVLabel", InformationHelper.GetApplicationName());
            this.xExtendedDataGrid.PreviousDataValueCopying += this.xExtendedDataGrid_PreviousDataValueCopying;
        }

        private void xExtendedDataGrid_PreviousDataValueCopying(object sender, PreviousDataValueCopyingEventArgs e)
        {
            e.Handled = true;
        }
    }
}

/*
 * Builds the target association control, titling its lookup column with a localized label that
 * includes the application name.
 */
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Import.Control
{
    public partial class TargetAssoControl : UIControl
	{
		public TargetAssoControl()
		{
			this.InitializeComponent();
			xLookupTargetColumn.Header = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.AssoTargetsBellatroPVLabel",InformationHelper.GetApplicationName());
		}
	}
}

/*
 * Builds the external third association control, titling its lookup column with a localized label
 * formatted with the application name.
 */
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Import.Control
{
    public partial class ExternalThirdAssoControl : UIControl
	{
		public ExternalThirdAssoControl()
		{
			this.InitializeComponent();
			xLookupExternalThirdColumn.Header = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ExternalThirdBellatroPVLabel", InformationHelper.GetApplicationName());
		}
	}
}

/*
 * Builds the unit association control, titling its lookup column with a localized label that
 * includes the application name.
 */
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Import.Control
{
    public partial class UnitAssoControl : UIControl
	{
		public UnitAssoControl()
		{
			this.InitializeComponent();
			xLookupUnitColumn.Header = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.UnitBellatroPVLabel", InformationHelper.GetApplicationName());
		}
	}
}

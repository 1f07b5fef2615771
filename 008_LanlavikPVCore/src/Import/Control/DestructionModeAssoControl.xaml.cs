/*
 * Builds the destruction mode association control and titles its lookup column with a localized
 * label formatted with the application name.
 */
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Import.Control
{
    public partial class DestructionModeAssoControl : UIControl
	{
		public DestructionModeAssoControl()
		{
			this.InitializeComponent();
			xLookupDestructionModeColumn.Header = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.DestructionModeBellatroPVLabel", InformationHelper.GetApplicationName());
		}
	}
}

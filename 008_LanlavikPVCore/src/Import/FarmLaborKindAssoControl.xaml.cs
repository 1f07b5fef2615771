/*
 * Code-behind for a UI control whose only added behavior is setting one lookup column's header
 * from a localized resource string formatted with the application name.
 */
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using System.Windows;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Core.Import
{
	/// <summary>
	/// Interaction logic for FarmLaborKindAssoControl.xaml
	/// </summary>
	public partial class FarmLaborKindAssoControl : UIControl
	{

		public FarmLaborKindAssoControl()
		{
			InitializeComponent();

			// Runs after InitializeComponent because the column field exists only once the XAML
			// has been loaded.
			this.xLookupFarmLaborKindColumn.Header = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.FarmLaborKindBellatroPVLabel", InformationHelper.GetApplicationName());
		}
	}
}

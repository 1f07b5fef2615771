/*
 * Form for the selected printing zones. Module casts the base InternalModule, which the
 * constructor sets to a new SelectedPrintingZoneModule before InitializeComponent runs.
 */
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Printing
{
	public partial class SelectedPrintingZoneForm : UIForm
	{

		public SelectedPrintingZoneModule Module
		{
			get
			{
				return (SelectedPrintingZoneModule)base.InternalModule;
			}
			private set
			{
				base.InternalModule = value;
			}
		}

		public SelectedPrintingZoneForm()
		{
			this.Module = new SelectedPrintingZoneModule();
			this.InitializeComponent();
		}
	}
}

/*
 * Builds its module after the XAML components, exposes it through a typed property backed by two
 * base-class slots, and passes data loading to that module.
 */
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.Mobility
{
	public partial class SyncDeviceHistoryInfoForm : UIEntityForm.UIEntityForm
	{
		#region "intialisation du module"

		private void InitializeModule()
		{
			Module = new SyncDeviceHistoryInfoModule();
		}

		public SyncDeviceHistoryInfoModule Module
		{
			get
			{
				return (SyncDeviceHistoryInfoModule)InternalModule;
			}
			set
			{
				// The getter reads only InternalModule, so both slots must be assigned together.
				InternalPVModule = value;
				InternalModule = (IUIModule)value;
			}
		}
		#endregion
		public SyncDeviceHistoryInfoForm()
		{
			InitializeComponent();
			InitializeModule();
		}
		
		protected override bool LoadData()
		{
			Module.LoadData();
			// Reports success even if the module loaded nothing.
			return true;
		}
	}
}

/*
 * Form that creates one InputCompanyLaborModule, shares it with its embedded detail control and
 * with every detail control it builds, and loads data through it using the current filter.
 */
using System.Windows;
using Lanlavik.PV.Common.Third.CompanyLabor;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
	public partial class InputCompanyLaborForm : UIEntityForm.UIEntityForm
	{
		#region Methods

		public InputCompanyLaborForm(): base()
		{
			InitializeComponent();
			// Must run before the detail control takes Module, because the getter reads
			// InternalModule.
			InitializeModule();
			xFarmGroupRightImportWizardAction.CommandTarget = this;
			xCompanyLaborImportWizardAction.CommandTarget = this;
			xCompanyLaborDetail.Module = this.Module;
		}

		private void InitializeModule()
		{
			this.Module = new InputCompanyLaborModule();
		}

		protected override FrameworkElement GetDetailImageModale()
		{
			InputCompanyLaborDetailControl InputCompanyLaborDetail = new InputCompanyLaborDetailControl();
			// Each call builds a new control bound to the form's module.
			InputCompanyLaborDetail.Module = this.Module;
			return InputCompanyLaborDetail;
		}

		protected override bool LoadData()
		{
			// The filter is assigned first so the load below uses it.
			Module.Filter = GetCurrentFilter();
			return Module.LoadDataExecutedDefault(CompanyLaborInfoLevels.InfoLevels4);
		}
		#endregion Methods

		#region Properties
		public InputCompanyLaborModule Module
		{
			get { return (InputCompanyLaborModule)InternalModule; }
			set
			{
				// Both base fields hold the same instance, and the getter reads only
				// InternalModule.
				InternalPVModule = value;
				InternalModule = value;
			}
		}
		#endregion Properties
	}
}

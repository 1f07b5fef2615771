/*
 * Creates the selected soil analysis form with its module, then adjusts two grid columns. The
 * laboratory column is forced to NotAllowed or FullControl according to the right of a function
 * looked up by code, and the farm column header comes from the farm group display info.
 */
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Printing
{
	public partial class SelectedSoilAnalysisForm : UIForm
	{
		public SelectedSoilAnalysisModule Module
		{
			get
			{
				return (SelectedSoilAnalysisModule)base.InternalModule;
			}
			private set
			{
				base.InternalModule = value;
			}
		}

		public SelectedSoilAnalysisForm()
		{
			this.Module = new SelectedSoilAnalysisModule();
			this.InitializeComponent();
			if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("10228").RightType == Rights.RightType.NotAllowed)
			{
				FunctionManager.SetOverrideRightType(this.xSoilAnalysisLaboratoryColumn, RightType.NotAllowed);
			}
			else
			{
				FunctionManager.SetOverrideRightType(this.xSoilAnalysisLaboratoryColumn, RightType.FullControl);
			}
			FarmGroupDisplayInfo farmGroupDisplayInfo = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "6");
			// A null display info leaves the header as an empty string.
			this.xSoilAnalysisFarmColumn.Header = ((farmGroupDisplayInfo != null) ? farmGroupDisplayInfo.FarmGroupHeaderLabel : string.Empty);
		}
	}
}

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Contracts.List.HarvestYear;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.List.HarvestYear
{
    /// <summary>
    /// Module of the screen of the harvest years: the harvest years of the current settings' selection.
    /// </summary>
    public class InputHarvestYearModule : PVModule<Common.List.HarvestYear.HarvestYear, HarvestYearView>
    {
        /// <summary>
        /// Loads the harvest years (those of the current default filter settings); on a violation the rows stay as they are.
        /// </summary>
        public void LoadData()
        {
            BusinessResult businessResult;
            Common.List.HarvestYear.HarvestYearCollection harvestYears = ServiceProviderHelper<IInputHarvestYearService>.Instance.LoadHarvestYears(PVContextManager.DefaultFilterSettings, out businessResult);
            CheckBusinessResult(businessResult);
            if (!businessResult.HasViolations())
            {
                CurrentEntities.LoadFrom<Common.List.HarvestYear.HarvestYear>(harvestYears);
            }
        }
    }
}

/*
 * Adds to the input module a check of whether a lookup entry belongs to the pastured meadow
 * farming modes.
 */
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        /// <summary>
        /// Only the entry's Code is compared, through PasturedMeadowFarmingModeCodes.Contains.
        /// </summary>
        private bool IsPasturedMeadowFarmingMode(LookupFertiListData m) =>
            PasturedMeadowFarmingModeCodes.Contains(m.Code);
    }
}

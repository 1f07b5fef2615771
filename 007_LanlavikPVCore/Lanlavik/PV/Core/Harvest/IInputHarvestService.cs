/*
 * Declares harvest operations: add, delete, load, two update variants and a realized yield
 * computation for one harvest Guid. AddHarvest and UpdateHarvestQuantity return void with status
 * in an out BusinessResult, and the rest return a BusinessResult. Both update members also take a
 * HarvestInfoLevels value.
 */
namespace Lanlavik.PV.Core.Harvest
{
    using Action = Lanlavik.PV.Common.Action.Action;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Harvest;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Harvest;
    using Lanlavik.PV.Core.Sync;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Contract of the service InputHarvestService.</summary>
    public interface IInputHarvestService
    {
        void AddHarvest(Common.Harvest.Harvest harvest, out BusinessResult businessResult);

        BusinessResult DeleteHarvests(List<Guid> harvestIds);

        BusinessResult<HarvestCollection> LoadHarvests(HarvestFilter filter);

        BusinessResult UpdateHarvest(Common.Harvest.Harvest harvest, HarvestInfoLevels infoLevels);

        /// <summary>
        /// Unlike UpdateHarvest, returns void and gives status through the out parameter.
        /// </summary>
        void UpdateHarvestQuantity(Common.Harvest.Harvest harvest, HarvestInfoLevels harvestInfoLevels, out BusinessResult businessResult);

        BusinessResult ComputeRealizedYield(Guid harvestId);
    }
}

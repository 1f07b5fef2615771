/*
 * Declares fertilizer upkeep on top of the ILoader and IMerger contracts over Fertilizer and
 * FertilizerFilter; each member returns its status as a BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>Contract of InputFertilizerService: its public methods.</summary>
    public interface IInputFertilizerService : ILoader<PV.Common.Supply.Fertilizer.Fertilizer, PV.Common.Supply.Fertilizer.FertilizerFilter>, IMerger<PV.Common.Supply.Fertilizer.Fertilizer, PV.Common.Supply.Fertilizer.FertilizerFilter>
    {
        /// <summary>
        /// Add and update both take a warning-test flag and a harvest year id, and update also
        /// takes FertilizerInfoLevels.
        /// </summary>
        BusinessResult AddFertilizer(PV.Common.Supply.Fertilizer.Fertilizer fertilizer, bool isWarningTestNeeded, Guid harvestYearId);

        /// <summary>
        /// Deletion takes only ids, with no warning flag and no harvest year.
        /// </summary>
        BusinessResult DeleteFertilizers(List<Guid> fertilizerIds);

        BusinessResult UpdateFertilizer(PV.Common.Supply.Fertilizer.Fertilizer fertilizer, PV.Common.Supply.Fertilizer.FertilizerInfoLevels fertilizerInfoLevels, bool isWarningTestNeeded, Guid harvestYearId);

        BusinessResult<PV.Common.Supply.Fertilizer.FertilizerCollection> LoadFertilizers(PV.Common.Supply.Fertilizer.FertilizerFilter fertilizerFilter);

        /// <summary>
        /// Loads the component data sets of one fertilizer, by id, at the given
        /// FertilizerComponentDataSetInfoLevels, with a FertilizerFilter as well.
        /// </summary>
        BusinessResult<PV.Common.Supply.Fertilizer.FertilizerComponentDataSetCollection> LoadFertilizerComponentDataSets(Guid fertilizerId, PV.Common.Supply.Fertilizer.FertilizerComponentDataSetInfoLevels fertilizerComponentDataSetInfoLevels, PV.Common.Supply.Fertilizer.FertilizerFilter fertilizerFilter);
    }
}

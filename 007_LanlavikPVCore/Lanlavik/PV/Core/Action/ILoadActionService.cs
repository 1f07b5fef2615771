/*
 * Declares read-only lookups around actions: actions, statuses, plot surface kinds, efficiencies
 * and a series of reference lists, each with its own filter type. The first three report through
 * an out BusinessResult, and the rest return BusinessResult<T>.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.ServiceModel;
using System.Globalization;
using Lanlavik.Data.SqlClient;
using System.Linq;
using Lanlavik.PV.Common.Harvest;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>Contract of the service LoadActionService.</summary>
    public interface ILoadActionService
    {
        LookupActionCollection LoadActions(LookupActionFilter lookupActionFilter, out BusinessResult businessResult);

        /// <summary>
        /// This is the only loader in this interface that takes no filter argument.
        /// </summary>
        LookupActionStatusCollection LoadActionStatuses(out BusinessResult businessResult);

        LookupPlotSurfaceKindCollection LoadPlotSurfaceKinds(LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilter, out BusinessResult businessResult);

        BusinessResult<LookupEfficiencyCollection> LoadEfficiencies(LookupEfficiencyFilter filter);

        /// <summary>
        /// Checks the given action ids against one farm id and returns a Guid list inside the
        /// result.
        /// </summary>
        BusinessResult<List<Guid>> CheckActionIdsBelongToFarmId(List<Guid> actionIds, Guid farmId);

        BusinessResult<List<LookupGoodPractice>> LoadLookupGoodPractices(LookupGoodPracticeFilter filter);

        BusinessResult<List<LookupFertilizerApplicationMethod>> LoadLookupFertilizerApplicationMethods(LookupFertilizerApplicationMethodFilter filter);

        BusinessResult<List<LookupPhenologicalStage>> LoadLookupPhenologicalStages(LookupPhenologicalStageFilter filter);

        BusinessResult<List<LookupTreatmentOrigin>> LoadLookupTreatmentOrigins(LookupTreatmentOriginFilter filter);

        BusinessResult<List<LookupHarvestFinality>> LoadHarvestFinalities(LookupHarvestFinalityFilter filter);

        BusinessResult<List<LookupEffluentTreatment>> LoadLookupEffluentTreatments(LookupEffluentTreatmentFilter filter);

        /// <summary>
        /// Rows come back untyped as object arrays, so callers must know the column order and cast
        /// each value.
        /// </summary>
        BusinessResult<List<Object[]>> LoadActionPlotsData(List<Guid> actionIds);
    }
}

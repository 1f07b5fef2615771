/*
 * Leaf analyses are exposed through business calls that pass work to LeafAnalysisRuleService and
 * LeafAnalysisDalService and return a BusinessResult that collects their outcome. The same loading
 * and saving also serve the generic ILoader and IMerger contracts, through LoadData and MergeData.
 * Only the lookup load opens its own DataAccessSession; every other data call passes a null
 * connection.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Analysis.Leaf;

public class InputLeafAnalysisService : Lanlavik.ServiceModel.ServiceBase, IInputLeafAnalysisService, ILoader<LeafAnalysis, LeafAnalysisFilter>, IMerger<LeafAnalysis, LeafAnalysisFilter>
{
    /// <summary>
    /// The whole batch is checked first, and any rule failure returns before anything is written.
    /// </summary>
    public BusinessResult AddOrUpdateLeafAnalyzes(List<LeafAnalysis> items)
    {
        var br = new BusinessResult();

        LeafAnalysisRuleService.CheckLeafAnalyzes(items, null, br);

        if (!br.IsSuccess)
        {
            return br;
        }

        LeafAnalysisDalService.AddOrUpdate(items, null, br);

        return br;
    }

    public BusinessResult<List<LeafAnalysis>> LoadLeafAnalyses(LeafAnalysisFilter filter)
    {
        var br = new BusinessResult<List<LeafAnalysis>>();

        var leafAnalyzes = LeafAnalysisDalService.LoadLeafAnalysis(filter, null, br);

        // When the data layer reports failure, Value is left unset, so callers should test
        // IsSuccess instead of reading Value.
        if (br.IsSuccess)
        {
            br.Value = leafAnalyzes;
        }

        return br;
    }

    public BusinessResult<List<LeafAnalysis>> LoadData(LeafAnalysisFilter filter)
    {
        return LoadLeafAnalyses(filter);
    }

    /// <summary>
    /// Unlike AddOrUpdateLeafAnalyzes, this writes without the rule check, and the filter is not
    /// used.
    /// </summary>
    public BusinessResult MergeData(List<LeafAnalysis> entities, LeafAnalysisFilter filter)
    {
        var br = new BusinessResult();

        LeafAnalysisDalService.AddOrUpdate(entities, null, br);

        return br;
    }

    public BusinessResult DeleteLeafAnalyzes(IEnumerable<Guid> ids)
    {
        var br = new BusinessResult();

        LeafAnalysisDalService.Delete(ids, null, br);

        return br;
    }

    public BusinessResult<List<AnalysisData>> LoadAnalysisDatas()
    {
        var br = new BusinessResult<List<AnalysisData>>();

        var analysisDatas = LeafAnalysisDalService.LoadAnalysisDatas(null, br);

        if (br.IsSuccess)
        {
            br.Value = analysisDatas;
        }

        return br;
    }

    public BusinessResult<List<LookupLeafAnalysis>> Load(LookupLeafAnalysisFilter filter)
    {
        var br = new BusinessResult<List<LookupLeafAnalysis>>();

        // The session's connection is handed to the data layer, and Complete is reached only if
        // the load returns without throwing.
        using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
        {
            // Get the entities list

            br.Value = LeafAnalysisDalService.Load(filter, scope.Connection, br);

            scope.Complete();
        }

        return br;
    }
}

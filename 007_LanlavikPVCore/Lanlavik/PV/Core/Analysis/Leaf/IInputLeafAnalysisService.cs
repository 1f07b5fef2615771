/*
 * Leaf analysis contract with the same shape as the irrigation water one: loader and merger for
 * LeafAnalysis, batch add-or-update, filtered load, delete by ids, analysis data and lookups.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    /// <summary>Contract of the service InputLeafAnalysisService.</summary>
    public interface IInputLeafAnalysisService : ILoader<LeafAnalysis, LeafAnalysisFilter>, IMerger<LeafAnalysis, LeafAnalysisFilter>
    {
        BusinessResult AddOrUpdateLeafAnalyzes(List<LeafAnalysis> items);

        BusinessResult<List<LeafAnalysis>> LoadLeafAnalyses(LeafAnalysisFilter filter);

        BusinessResult DeleteLeafAnalyzes(IEnumerable<Guid> ids);

        BusinessResult<List<AnalysisData>> LoadAnalysisDatas();

        /// <summary>
        /// Returns lookup entries rather than full LeafAnalysis records.
        /// </summary>
        BusinessResult<List<LookupLeafAnalysis>> Load(LookupLeafAnalysisFilter filter);
    }
}

/*
 * Irrigation water analysis contract that adds to the generic loader and merger a batch
 * add-or-update, a filtered load, a delete by ids, analysis data and lookup loading, all returning
 * BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Rules;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    /// <summary>Contract of the service InputIrrigationWaterAnalysisService.</summary>
    public interface IInputIrrigationWaterAnalysisService : ILoader<IrrigationWaterAnalysis, IrrigationWaterAnalysisFilter>, IMerger<IrrigationWaterAnalysis, IrrigationWaterAnalysisFilter>
    {
        BusinessResult AddOrUpdateIrrigationWaterAnalyzes(List<IrrigationWaterAnalysis> irrigationWaterAnalyzes);

        BusinessResult<List<IrrigationWaterAnalysis>> LoadIrrigationWaterAnalyzes(IrrigationWaterAnalysisFilter irrigationWaterAnalysisFilter);

        /// <summary>
        /// Accepts any IEnumerable of ids, so a list, an array or a query can be passed.
        /// </summary>
        BusinessResult DeleteIrrigationWaterAnalyzes(IEnumerable<Guid> ids);

        BusinessResult<List<AnalysisData>> LoadAnalysisDatas();

        /// <summary>
        /// Returns lookup entries, unlike LoadIrrigationWaterAnalyzes, which returns full records.
        /// </summary>
        BusinessResult<List<LookupIrrigationWaterAnalysis>> Load(LookupIrrigationWaterAnalysisFilter filter);
    }
}

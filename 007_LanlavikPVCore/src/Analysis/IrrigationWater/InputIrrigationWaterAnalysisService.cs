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
    /// <summary>
    /// Service entry point for irrigation water analyses. It also serves as loader and merger so
    /// data synchronisation can reuse the same data access.
    /// </summary>
    public class InputIrrigationWaterAnalysisService : ServiceBase, IInputIrrigationWaterAnalysisService, ILoader<IrrigationWaterAnalysis, IrrigationWaterAnalysisFilter>, IMerger<IrrigationWaterAnalysis, IrrigationWaterAnalysisFilter>
    {
        #region IInputIrrigationWaterAnalysisService Members
        /// <summary>
        /// Add or update a list of irrigation water analysis
        /// </summary>
        /// <param name="irrigationWaterAnalyzes">The irrigation water analyzes</param>
        /// <returns>
        /// The operation result
        /// </returns>
        public BusinessResult AddOrUpdateIrrigationWaterAnalyzes(List<IrrigationWaterAnalysis> irrigationWaterAnalyzes)
        {
            var result = new BusinessResult();

            // Business rules verification
            // Control IrrigationWaterAnalyzes values
            IrrigationWaterAnalysisRuleService.CheckIrrigationWaterAnalyzes(irrigationWaterAnalyzes, null, result);

            // Stop on any rule failure so that a batch with an invalid analysis writes nothing.
            // The rule messages are returned as they are.
            if (!result.IsSuccess)
                return result;

            // Data access
            IrrigationWaterAnalysisDalService.AddOrUpdate(irrigationWaterAnalyzes, null, result);

            return result;
        }

        /// <summary>
        /// Load a list of irrigation water analysis
        /// </summary>
        /// <param name="irrigationWaterAnalysisFilter"></param>
        /// <returns>A list of IrrigationWaterAnalysis</returns>
        public BusinessResult<List<IrrigationWaterAnalysis>> LoadIrrigationWaterAnalyzes(IrrigationWaterAnalysisFilter irrigationWaterAnalysisFilter)
        {
            var result = new BusinessResult<List<IrrigationWaterAnalysis>>();
            // No connection is passed in, so this load does not share a session with other calls.
            List<IrrigationWaterAnalysis> list = IrrigationWaterAnalysisDalService.LoadIrrigationWaterAnalysis(irrigationWaterAnalysisFilter, null, result);

            // Value is set only on success, so on failure callers get the error messages and the
            // default Value, not a partial list.
            if (result.IsSuccess)
                result.Value = list;

            return result;
        }

        /// <summary>Delete the specified irrigation water analyzes.</summary>
        /// <param name="ids">The identifiers.</param>
        /// <returns>The result</returns>
        public BusinessResult DeleteIrrigationWaterAnalyzes(IEnumerable<Guid> ids)
        {
            // Deletion runs no business-rule checks, and the identifiers go straight to data
            // access.
            var result = new BusinessResult();

            // Data access
            IrrigationWaterAnalysisDalService.Delete(ids, null, result);

            return result;
        }

        /// <summary>
        /// Load the possible analysis data
        /// </summary>
        /// <returns>A list of AnalysisData</returns>
        public BusinessResult<List<AnalysisData>> LoadAnalysisDatas()
        {
            var result = new BusinessResult<List<AnalysisData>>();
            List<AnalysisData> list = IrrigationWaterAnalysisDalService.LoadAnalysisDatas(null, result);

            if (result.IsSuccess)
                result.Value = list;

            return result;
        }
        #endregion

        /// <summary>
        /// Load LookupIrrigationWaterAnalysis
        /// </summary>
        /// <param name="filter">The LookupIrrigationWaterAnalysis filter.</param>
        /// <returns>A the filtered list of LookupIrrigationWaterAnalysis</returns>
        public BusinessResult<List<LookupIrrigationWaterAnalysis>> Load(LookupIrrigationWaterAnalysisFilter filter)
        {
            var result = new BusinessResult<List<LookupIrrigationWaterAnalysis>>();

            // The session reports its failures into result. Complete is reached only if Load
            // returns without throwing.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The value is assigned even when result records a failure, unlike the other load
                // methods, which leave Value unset.
                result.Value = IrrigationWaterAnalysisDalService.Load(filter, session.Connection, result);
                session.Complete();
            }

            return result;
        }

        #region ILoader<IrrigationWaterAnalysis, IrrigationWaterAnalysisFilter> Members

        /// <summary>
        /// Load a list of irrigationwater analysis
        /// </summary>
        /// <param name="filter"></param>
        /// <returns>A list of IrrigationWaterAnalysis</returns>
        public BusinessResult<List<IrrigationWaterAnalysis>> LoadData(IrrigationWaterAnalysisFilter filter)
        {
            // This delegates to the public load so synchronisation and direct callers go through
            // the same path.
            return LoadIrrigationWaterAnalyzes(filter);
        }

        #endregion
        #region IMerger<IrrigationWaterAnalysis, IrrigationWaterAnalysisFilter> Members

        /// <summary>
        /// Entities are written directly, without the rule checks that
        /// AddOrUpdateIrrigationWaterAnalyzes runs first. Errors reach the caller only through the
        /// returned result.
        /// </summary>
        public BusinessResult MergeData(List<IrrigationWaterAnalysis> entities, IrrigationWaterAnalysisFilter filter)
        {
            var result = new BusinessResult();
            IrrigationWaterAnalysisDalService.AddOrUpdate(entities, null, result);
            return result;
        }

        #endregion
    }
}

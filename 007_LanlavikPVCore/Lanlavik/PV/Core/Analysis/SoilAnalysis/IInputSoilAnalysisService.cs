/*
 * Declares soil analysis entry operations: adding, loading, updating and deleting analyses,
 * loading analysis data, and working with map objects identified by Guid. It also inherits the
 * generic loader and merger contracts, typed on SoilAnalysis with SoilAnalysisFilter. Most writes
 * return nothing and report through an out BusinessResult, so callers must check that result after
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// Contrat du service InputSoilAnalysisService
    /// </summary>
    public interface IInputSoilAnalysisService : ILoader<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisFilter>, IMerger<Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisFilter>
    {
        void AddSoilAnalysis(Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis, out Data.BusinessResult businessResult);

        /// <summary>
        /// The batch add takes the map objects and the sheet id together with the analyses, so both
        /// arrive in one call.
        /// </summary>
        void AddSoilAnalyses(SoilAnalysisCollection soilAnalyses, List<PVMapObject> mapObjects, Guid sheetId, out Data.BusinessResult businessResult);

        Data.BusinessResult<SoilAnalysisCollection> LoadSoilAnalyses(SoilAnalysisFilter soilAnalysisFilter);

        void UpdateSoilAnalysis(Common.Analysis.SoilAnalysis.SoilAnalysis soilAnalysis, SoilAnalysisInfoLevels soilAnalysisInfoLevels, out Data.BusinessResult businessResult);

        /// <summary>
        /// Modified and added map objects come in separate lists, together with the same
        /// SoilAnalysisInfoLevels type used by the single-item update.
        /// </summary>
        void UpdateSoilAnalyses(SoilAnalysisCollection soilAnalyses, SoilAnalysisInfoLevels soilAnalysisInfoLevels, List<PVMapObject> modifiedMapObjects, List<PVMapObject> addedMapObjects, Guid sheetId, out Data.BusinessResult businessResult);

        Data.BusinessResult DeleteSoilAnalyses(List<Guid> soilAnalysisIds);

        AnalysisDataCollection LoadAnalysisDatas(out Data.BusinessResult businessResult);

        PVMapObject GetMapObjectSoilAnalysis(Guid idMapObject, SheetBusinessKindKind sheetKind, out Data.BusinessResult br);

        /// <summary>
        /// Returns a Guid, and br carries the outcome, so read br before using the returned id.
        /// </summary>
        Guid DuplicateMapObjectSoilAnalysis(Guid idMapObject, out Data.BusinessResult br);

        /// <summary>
        /// Returns a CopyToResult and also reports through an out BusinessResult, so a caller has
        /// two results to inspect.
        /// </summary>
        CopyToResult CopySoilAnalysisToSecondaryObjects(HashSet<Guid> ids, CopyToSettings copyToSettings, out Data.BusinessResult businessResult);
    }
}

/*
 * Reads and writes soil analyses in SQL Server. Each analysis has a header row in PV.SoilAnalysis,
 * one row per measured element in PV.SoilAnalysis_AnalysisData, a phosphorus correction in
 * PV.SoilAnalysis_AnalysisDataCorrection, and the plot map objects the headers point to. The add,
 * update and load paths first load the unit list, because values are stored multiplied by their
 * unit's conversion factor and read back divided by it. Writes flatten analyses into one item per
 * analysis and element, send them as table-valued parameters and run MERGE statements inside a
 * RequiresNew transaction scope that commits only when the BusinessResult holds no violations.
 * Loading builds its SQL text and its parameters in two separate methods whose conditions must
 * mirror each other, reads the headers, then fills measures from a second query. Deletion hides
 * analyses that are still in use instead of removing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis{
    using SoilAnalysis = Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis;

    /// <summary>
    /// Declares no fields, so an instance holds no state between calls. Every method either opens
    /// its own Connect or works on one passed in by its caller.
    /// </summary>
    public class SoilAnalysisDalService
    {
        /// <summary>
        /// Identifies this entity to the sync services. DeleteSoilAnalyses passes it to
        /// UseContextInQuery on the DELETE of the header rows.
        /// </summary>
        public static SyncConcept SyncConcept {
            get {
                return SyncConcept.SoilAnalysis;
            }
        }

        /// <summary>
        /// Clears every selection field of the query builder before copying the sync filter onto
        /// it, so nothing from an earlier use carries over. FarmGroupIds is never left null:
        /// without farm groups in the filter it becomes an empty list, next to FarmGroupNull =
        /// true. Ids are set only when the filter has ids to load and otherwise stay null.
        /// </summary>
        public static void SetFilter(SoilAnalysisQueryBuilder qb, SyncFilter filter)
        {
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;
            qb.FarmGroupNull = true;
            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }
            else
            {
                qb.FarmGroupIds = new List<Guid>();
            }
            if (filter.HaveIdsToLoad)
            {
                qb.Ids = filter.IdsToLoad;
            }
        }

        /// <summary>
        /// Inserts or updates the given analyses with their map objects in one transaction.
        /// Violations go into businessResult. When the caller passes null, a local result is used
        /// instead, so the caller never sees them. A null mapObjects list is rejected by the checks
        /// below, but an empty one is allowed.
        /// </summary>
        public void AddSoilAnalyses(SoilAnalysisFilter soilAnalysisFilter, IList<SoilAnalysis> soilAnalyses, List<PVMapObject> mapObjects, Guid sheetId, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(soilAnalyses, "soilAnalyses");
            ParameterHelper.CheckNullParameter(mapObjects, "mapObjects");
            ParameterHelper.CheckNullParameter(soilAnalysisFilter, "soilAnalysisFilter");
            SyncSqlQueryService.CheckSyncNullParameter(soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Units are loaded before the transaction opens. If that load reports any violation,
            // nothing is written and the method returns with those violations in the result.
            UnitCollection unitCollection = GetSoilAnalysisUnits(soilAnalysisFilter,businessResult);
            if (businessResult.HasViolations())
            {
                return;
            }

            // RequiresNew gives this work its own transaction, independent of any ambient one.
            // Leaving the scope without calling Complete rolls back every statement run on the
            // connection opened below.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    connect.Open();

                    // Both conditions must hold. An empty list or an empty sheet id skips all map
                    // object work, including the business kind lookup.
                    if (mapObjects.Any() && sheetId != Guid.Empty)
                    {
                        var mapObjectDalService = new MapObjectDalService();
                        BusinessResult br = new BusinessResult();

                        /*Use when domain of sync is computed with a parcel*/
                        // IPPROD-1426 les light map object n'ont pas d'ObjectBusinessKindId donc on les récupère depuis le type de carte et le type de l'objet
                        foreach (var mapObject in mapObjects) { 
                            // An object without a business kind gets the plot/analysis kind,
                            // looked up on the same connection. The object is changed in place, so
                            // the caller's instance carries the new id afterwards.
                            if (GuidHelper.IsNullOrEmpty(mapObject.ObjectBusinessKindId)) {
                                mapObject.ObjectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.Plot, SheetBusinessKindKind.Plot_Analysis, connect, br);
                            }
                        }

                        mapObjectDalService.AddMapObjects(sheetId, mapObjects, connect, businessResult);
                    }

                    // Headers are merged first, then the per-element rows and the corrections that
                    // refer to the same analysis ids. The unit collection is turned into a
                    // dictionary keyed by id, and ToDictionary throws if two units share an id.
                    MergeSoilAnalyzes(soilAnalyses, unitCollection, connect, businessResult);

                    MergeSoilAnalyzesData(soilAnalyses, unitCollection.ToDictionary(item => item.Id), connect, businessResult);

                    MergeSoilAnalyzesDataCorrection(soilAnalyses, connect, businessResult);
                    // Only a run without violations commits. A violation recorded by AddMapObjects
                    // or by any of the three merges discards all of their writes together.
                    if (!businessResult.HasViolations()) {
                        transaction.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Same contract as AddSoilAnalyses, but map objects arrive as two lists handled
        /// separately: modified ones go through UpdateMapObjects and new ones through
        /// AddMapObjects. Unlike the add path, sheetId is not compared with Guid.Empty here.
        /// soilAnalysisInfoLevels is only null-checked and plays no further part in the write.
        /// </summary>
        public void UpdateSoilAnalyses(SoilAnalysisFilter soilAnalysisFilter, SoilAnalysisCollection soilAnalyses, SoilAnalysisInfoLevels soilAnalysisInfoLevels, List<PVMapObject> modifiedMapObjects, List<PVMapObject> addedMapObjects, Guid sheetId, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(soilAnalyses, "soilAnalyses");
            ParameterHelper.CheckNullParameter(soilAnalysisInfoLevels, "soilAnalysisInfoLevels");
            ParameterHelper.CheckNullParameter(modifiedMapObjects, "modifiedMapObjects");
            ParameterHelper.CheckNullParameter(addedMapObjects, "addedMapObjects");
            ParameterHelper.CheckNullParameter(soilAnalysisFilter, "soilAnalysisFilter");
            SyncSqlQueryService.CheckSyncNullParameter(soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            UnitCollection unitCollection = GetSoilAnalysisUnits(soilAnalysisFilter, businessResult);
            if (businessResult.HasViolations()) {
                return;
            }

            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew)) {
                using (var connect = new Connect()) {
                    connect.Open();

                    if (modifiedMapObjects.Any()){
                        // Each helper builds and returns its own BusinessResult, which is merged
                        // into the caller's result. Their business kind lookups and writes run on
                        // this connection, inside this transaction.
                        businessResult.Merge(UpdateMapObjects(modifiedMapObjects, sheetId, connect));
                    }

                    if (addedMapObjects.Any()){
                        businessResult.Merge(AddMapObjects(addedMapObjects, sheetId, connect));
                    }

                    // Here corrections are merged first and headers last, the reverse of
                    // AddSoilAnalyses. All three statements share one connection and one
                    // transaction, so they commit or roll back together.
                    MergeSoilAnalyzesDataCorrection(soilAnalyses, connect, businessResult);
                    MergeSoilAnalyzesData(soilAnalyses, unitCollection.ToDictionary(item => item.Id), connect, businessResult);
                    MergeSoilAnalyzes(soilAnalyses, unitCollection, connect, businessResult);
                    if (!businessResult.HasViolations()) {
                        transaction.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Fills in missing business kinds, then updates the objects on the sheet. Violations from
        /// the kind lookups collect in a first result. That result is copied into the returned one,
        /// and the update then adds its own violations, so the caller gets both in one
        /// BusinessResult.
        /// </summary>
        private static BusinessResult UpdateMapObjects(List<PVMapObject> modifiedMapObjects, Guid sheetId, Connect connect) {
            BusinessResult businessResult = new BusinessResult();
            BusinessResult br;
            // IPPROD-1426 les light map object n'ont pas d'ObjectBusinessKindId donc on les récupère depuis le type de carte et le type de l'objet
            foreach (var mapObject in modifiedMapObjects){
                if (GuidHelper.IsNullOrEmpty(mapObject.ObjectBusinessKindId)){
                    mapObject.ObjectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.Plot, SheetBusinessKindKind.Plot_Analysis, connect, businessResult);
                }
            }

            br = new BusinessResult();
            br.Merge(businessResult);
            new MapObjectDalService().UpdateMapObjects(modifiedMapObjects, sheetId, true, connect, br);
            return br;
        }
        /// <summary>
        /// Counterpart of UpdateMapObjects for new objects. It fills business kinds the same way
        /// and collects results in the same two stages, but ends by inserting the objects on the
        /// sheet.
        /// </summary>
        private static BusinessResult AddMapObjects(List<PVMapObject> addedMapObjects, Guid sheetId, Connect connect) {
            BusinessResult businessResult = new BusinessResult();
            BusinessResult br;
            // IPPROD-1426 les light map object n'ont pas d'ObjectBusinessKindId donc on les récupère depuis le type de carte et le type de l'objet
            foreach (var mapObject in addedMapObjects){
                if (GuidHelper.IsNullOrEmpty(mapObject.ObjectBusinessKindId)){
                    mapObject.ObjectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.Plot, SheetBusinessKindKind.Plot_Analysis, connect, businessResult);
                }
            }

            br = new BusinessResult();
            br.Merge(businessResult);
            new MapObjectDalService().AddMapObjects(sheetId, addedMapObjects, connect, br);
            return br;
        }

        /// <summary>
        /// Deletes or hides analyses in one transaction and returns what happened. An empty id list
        /// does nothing and returns an empty result. Used analyses are kept but made invisible.
        /// Unused ones are removed along with their data and corrections, and outside sync mode
        /// their map objects too. Any other failure of the usage check stops the call before any
        /// statement runs.
        /// </summary>
        public BusinessResult DeleteSoilAnalyses(SoilAnalysisFilter soilAnalysisFilter, List<Guid> soilAnalysisIds)
        {
            ParameterHelper.CheckNullParameter(soilAnalysisIds, "soilAnalysisIds");
            ParameterHelper.CheckNullParameter(soilAnalysisFilter, "soilAnalysisFilter");
            SyncSqlQueryService.CheckSyncNullParameter(soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            var businessResult = new BusinessResult();
            var businessResultMapObjects = new BusinessResult();

            SoilAnalysisRuleService soilAnalysisRuleService = new SoilAnalysisRuleService();
            
            // Two disjoint lists filled by the usage check below. An id ends up in at most one of
            // them, or in neither if the check fails.
            List<Guid> lstToSetInvisible = new List<Guid>();
            List<Guid> lstToDelete = new List<Guid>();

            if (soilAnalysisIds.Any())
            {
                using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (var connect = new Connect())
                    {
                        try
                        {
                            connect.Open();
                            // Préparation de la liste des analyses à supprimer et de la liste des analyses à masquer
                            foreach (Guid soilAnalysisId in soilAnalysisIds)
                            {
                                // The usage check only needs the id, so a bare SoilAnalysis
                                // carrying nothing but Id is built for it.
                                BusinessResult businessResultCheckingUsage = soilAnalysisRuleService.CheckSoilAnalysisUsed(new Common.Analysis.SoilAnalysis.SoilAnalysis { Id = soilAnalysisId }, connect);
                                if (businessResultCheckingUsage.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                                {
                                    lstToSetInvisible.Add(soilAnalysisId);
                                    // The UsingError is recorded on a new SoilAnalysis with the
                                    // same id, so callers can tell which analysis was hidden.
                                    businessResult.EntitiesRef[new Common.Analysis.SoilAnalysis.SoilAnalysis { Id = soilAnalysisId }].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Error);
                                }
                                else if (businessResultCheckingUsage.IsSuccess)
                                {
                                    lstToDelete.Add(soilAnalysisId);
                                }
                                else
                                {
                                    businessResult.Merge(businessResultCheckingUsage);
                                    // No UPDATE or DELETE has run yet at this point, so returning
                                    // writes nothing. The using blocks still dispose the
                                    // connection and the uncompleted scope.
                                    return businessResult;
                                }
                            }

                            // FirstOrDefault yields Guid.Empty on an empty list, so the UPDATE
                            // runs only when at least one id was collected and the first one is
                            // not empty.
                            if (!GuidHelper.IsNullOrEmpty(lstToSetInvisible.FirstOrDefault()))
                            {
                                //Requete de masquage des analyses concernées
                                string queryStringInvisible = "  UPDATE PV.SoilAnalysis" +
                                                                            @" SET PV.SoilAnalysis.IsVisible = 0
						                WHERE PV.SoilAnalysis.Id IN (SELECT Id FROM @SoilAnalysisIds) 
						                AND PV.SoilAnalysis.DomainId = @DomainId;";

                                // The ids go in as a table-valued parameter, and the domain id
                                // parameter limits the update to rows of the current domain.
                                using (var command = connect.CreateSqlCommand(queryStringInvisible))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SoilAnalysisIds", lstToSetInvisible));
                                    command.ExecuteNonQuery();
                                }
                            }

                            // Uses the same first-element test as the hiding step. The delete
                            // block runs only when at least one unused analysis was found.
                            if (!GuidHelper.IsNullOrEmpty(lstToDelete.FirstOrDefault()))
                            {
                                //Requete de suppression des données d'analyses
                                string queryStringAnalysisData = " DELETE SoilAnalysis_AnalysisData " +
                                                                    @" FROM PV.SoilAnalysis_AnalysisData 
                                                                WHERE PV.SoilAnalysis_AnalysisData.SoilAnalysisId IN (SELECT Id FROM @soilAnalysisIds)
						                                        AND DomainId = @DomainId;";

                                string queryStringAnalysisDataCorrection = " DELETE SoilAnalysis_AnalysisDataCorrection " +
                                                                    @" FROM PV.SoilAnalysis_AnalysisDataCorrection 
                                                                WHERE 
                                                                    PV.SoilAnalysis_AnalysisDataCorrection.SoilAnalysisId IN (SELECT Id FROM @soilAnalysisIds)
						                                            AND DomainId = @DomainId;";

                                // Element data and correction rows are removed before the header
                                // rows of the same analyses. The order is element data, then
                                // corrections, then headers.
                                using (SqlCommand comm = connect.CreateSqlCommand(queryStringAnalysisData)) {
                                    comm.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@soilAnalysisIds", lstToDelete));
                                    comm.ExecuteNonQuery();
                                }
                                using (SqlCommand comm = connect.CreateSqlCommand(queryStringAnalysisDataCorrection)) {
                                    comm.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@soilAnalysisIds", lstToDelete));
                                    comm.ExecuteNonQuery();
                                }

                                //On récupère les obj carte
                                List<Guid> mapObjectsIds = GetMapObjectsIds(lstToDelete, connect);

                                //Requete de suppression des analyses concernées
                                string queryString = @"DELETE PV.SoilAnalysis 
						                                FROM PV.SoilAnalysis 
						                                WHERE PV.SoilAnalysis.Id IN (SELECT Id FROM @soilAnalysisIds) 
						                                AND DomainId = @DomainId;";
                                // The map object ids were read just before this DELETE, because
                                // afterwards no row links them to the deleted analyses.
                                // UseContextInQuery attaches the sync concept to this command
                                // only, not to the earlier data and correction deletes.
                                using (var command = connect.CreateSqlCommand(queryString))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@soilAnalysisIds", lstToDelete));
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }

                                // Suppr des objet carte après celle des analyse pour faire sauté la contrainte d'intégrité
                                if (soilAnalysisFilter.FilterInfoLevels != FilterInfoLevels.Sync) {
                                    // Only non-sync calls delete map objects; in sync mode they
                                    // stay in place. Their violations are kept in a separate
                                    // result, which decides the commit below, and are also merged
                                    // into the returned result.
                                    new MapObjectDalService().DeleteMapObjects(mapObjectsIds, connect, businessResultMapObjects);
                                    businessResult.Merge(businessResultMapObjects);
                                }
                            }

                            // Commits unless plot violations were recorded. Usage violations only
                            // report the analyses that were hidden.
                            if (businessResultMapObjects.IsSuccess)
                            {
                                transaction.Complete();
                            }
                        }
                        catch (SqlException e)
                        {
                            // Any SqlException from the usage checks, updates or deletes is turned
                            // into violations. The scope is then left without Complete, so all
                            // hiding and deleting done in this call rolls back.
                            new SqlDataExceptionHandlerSoilAnalysis().Analyze(e, businessResult);
                        }
                    }
                }
            }
            // The result may hold violations both when the transaction committed with hidden
            // analyses and when it rolled back after an SqlException. HasViolations alone does not
            // tell the two apart.
            return businessResult;
        }

        /// <summary>
        /// Returns the map object id of each listed analysis within the current domain. Analyses
        /// without a map object are dropped, so the list can be shorter than the input. An id
        /// appears once per analysis that points to it, so duplicates are possible.
        /// </summary>
        private  List<Guid> GetMapObjectsIds(List<Guid> soilAnalysisIds, Connect connect)
        {
            string queryStringMapObjectsIds = @"SELECT PV.SoilAnalysis.MapObjectId FROM PV.SoilAnalysis
                                    WHERE PV.SoilAnalysis.Id IN (SELECT Id FROM @soilAnalysisIds)
                                                    AND DomainId = @DomainId;";
            using (var command = connect.CreateSqlCommand(queryStringMapObjectsIds))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@soilAnalysisIds", soilAnalysisIds));

                using(var dataReader = command.ExecuteReader()) {
                    var results = new List<Guid>();

                    // mapobjectId
                    while (dataReader.Read())
                    {
                        results.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "MapObjectId"));
                    }

                    // Je ne prend pas les Guid.Empty
                    return results.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
                }
            }
        }

        /// <summary>
        /// Loads analyses in two passes: headers through a query built from the filter and loading
        /// level, then measures for every loaded header. It returns null, not an empty collection,
        /// on unit-load violations, on header-load violations, and on SqlException. The reasons are
        /// in businessResult, which is lost if the caller passed null.
        /// </summary>
        public SoilAnalysisCollection LoadSoilAnalyses(SoilAnalysisFilter soilAnalysisFilter, LoadingLevel loadingLevel, HashSet<Guid> ids, DefaultFilterSettings defaultFilterSettings, SoilAnalysisInfoLevels soilAnalysisInfoLevels, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(loadingLevel, "loadingLevel");
            ParameterHelper.CheckNullParameter(soilAnalysisFilter, "soilAnalysisFilter");
            SyncSqlQueryService.CheckSyncNullParameter(soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            // Required arguments depend on the loading level. Partial needs default filter
            // settings for its farm-group filter. LightList needs an id list, taken from the sync
            // filter in sync mode and from ids otherwise. HeavyDetail is not checked here, but
            // later reads the first element of ids.
            if(loadingLevel == LoadingLevel.Partial)
            {
                ParameterHelper.CheckNullParameter(defaultFilterSettings, "defaultFilterSettings");
            }
            else if (loadingLevel == LoadingLevel.LightList)
            {
                if (soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                {
                    ParameterHelper.CheckNullParameter(soilAnalysisFilter.SyncFilter.IdsToLoad, "soilAnalysisFilter.SyncFilter.IdsToLoad");
                }
                else
                {
                    ParameterHelper.CheckNullParameter(ids, "ids");
                }
            }

            SoilAnalysisCollection results = null;
            // The sync action is read once and shared by both passes. With Remove, only ids are
            // loaded and the measures pass is skipped.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            UnitCollection unitCollection = GetSoilAnalysisUnits(soilAnalysisFilter, businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }

            using (var connect = new Connect()) {
                connect.Open();

                // The SQL text is built before the try block, so an exception thrown while
                // building it reaches the caller as is instead of being converted into violations.
                string loadSoilAnalysesQuery = ComputeLoadingSoilAnalysesQuery(soilAnalysisFilter, loadingLevel, defaultFilterSettings, soilAnalysisInfoLevels);
                try
                {
                    results = LoadSoilAnalysesWithoutMeasure(soilAnalysisFilter, loadingLevel, ids, soilAnalysisInfoLevels, businessResult, syncAction, connect, loadSoilAnalysesQuery, unitCollection);
                    if (businessResult.HasViolations())
                    {
                        return null;
                    }
                    if (syncAction != SyncAction.Remove)
                    {
                        LoadSoilAnalysesMeasures(soilAnalysisInfoLevels, results, connect, unitCollection);
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerSoilAnalysis().Analyze(e, businessResult);
                    return null;
                }
            }

            return results;
        }

        /// <summary>
        /// Maps a data kind to the value stored in AnalysisDataKindId. Any kind not listed returns
        /// 0.
        /// </summary>
        private static int GetAnalysisDataKindId(AnalysisDataKind kind)
        {
            switch (kind) {
                case AnalysisDataKind.Elements:
                    return (int)AnalysisDataKindIdValues.ElementsAnalysisData;
                case AnalysisDataKind.GranulometricData:
                    return (int)AnalysisDataKindIdValues.GranulometricAnalysisData;
                case AnalysisDataKind.Micronutrients:
                    return (int)AnalysisDataKindIdValues.MicronutrientsAnalysisData;
            }
            return 0;
        }

        /// <summary>
        /// Fills Elements, Granulometry and Micronutrients on analyses that are already loaded,
        /// using a single query. It does nothing unless at least one of those three info levels is
        /// requested. Each row is routed by its data kind id to the matching loader, and a row
        /// whose kind matches none of them is ignored.
        /// </summary>
        private static void LoadSoilAnalysesMeasures(SoilAnalysisInfoLevels soilAnalysisInfoLevels, SoilAnalysisCollection soilAnalyses, Connect connect, UnitCollection unitCollection)
        {
            if ( soilAnalysisInfoLevels.HasFlag(SoilAnalysisInfoLevels.GranulometricData) || soilAnalysisInfoLevels.HasFlag(SoilAnalysisInfoLevels.ElementAnalysisData) || soilAnalysisInfoLevels.HasFlag(SoilAnalysisInfoLevels.MicroNutrient)) {
                // The cross join yields one row for every pair of analysis and requested element,
                // even where nothing is stored, so each requested element is visited and gets null
                // when no value exists. isnull takes the stored unit and falls back to the
                // element's default unit. Rows come ordered by analysis, then element.
                var queryString = @"
select
    sa.Id,
    eids.id as AnalysisDataId,
    saad.AnalysisValue as AnalysisValue,
    saad.AnalysisMethodId,
    saadc.Correction,
    saad.ElementContentClassId,
    isnull(saad.UnitId, adu.UnitId) as UnitId,
    ad.AnalysisDataKindId as AnalysisDataKindId
    from PV.SoilAnalysis sa
cross join @ElementIds eids
inner join PV_System.AnalysisData ad on ad.Id = eids.Id
left outer join PV.SoilAnalysis_AnalysisData saad on sa.Id = saad.SoilAnalysisId and sa.DomainId = saad.DomainId and saad.AnalysisDataId = eids.id
left outer join PV.AnalysisData_Unit adu on eids.id = adu.AnalysisDataId and adu.IsDefault = 1
left outer join PV.SoilAnalysis_AnalysisDataCorrection saadc on saad.SoilAnalysisId = saadc.SoilAnalysisId and saad.AnalysisDataId = saadc.AnalysisDataId and saad.DomainId = saadc.DomainId
where sa.Id in (select Id from @SoilAnalysisIds)
                and sa.DomainId = @DomainId
                order by sa.Id, eids.Id;";

                // Keyed by id so each row can be attached to its analysis. ToDictionary throws if
                // the collection holds the same id twice. Every row's Id comes from
                // @SoilAnalysisIds, which is built from this same collection, so each lookup below
                // finds its entry.
                var soilDict = soilAnalyses.ToDictionary(item => item.Id);
                using (var command = connect.CreateSqlCommand(queryString))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SoilAnalysisIds", soilAnalyses.Select(item => item.Id)));
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ElementIds", SoilAnalysisRuleService.GetElementIds(soilAnalysisInfoLevels)));
                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var soilAnalyseId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            var analysisDataKindId = SqlQueryService.GetIntFromDataReader(dataReader, "AnalysisDataKindId");
                            var unitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "UnitId");

                            var value = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "AnalysisValue");
                            var valueCorrection = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "Correction");
                            // Stored values are in the base scale and are divided by the unit's
                            // conversion factor. A stored 250 with a factor of 10 gives the
                            // analysis 25. If the unit is not in the collection, the factor is
                            // null and so is the resulting value.
                            if (!GuidHelper.IsNullOrEmpty(unitId) && value.HasValue){
                                value = value / GetUnitConversion(unitCollection, unitId.Value);
                            }

                            if (analysisDataKindId == GetAnalysisDataKindId(AnalysisDataKind.GranulometricData)){
                                LoadGranulometricData(soilDict[soilAnalyseId], dataReader, unitId, value);
                            }

                            if (analysisDataKindId == GetAnalysisDataKindId(AnalysisDataKind.Elements)){
                                LoadElementsAnalysisData(soilDict[soilAnalyseId], dataReader, unitId, value);
                                // Corrections are read only for element rows. The correction
                                // column is null where no correction row matches, and that null is
                                // assigned too.
                                LoadCorrectionElementsAnalysisData(soilDict[soilAnalyseId], dataReader, valueCorrection);
                            }

                            if (analysisDataKindId == GetAnalysisDataKindId(AnalysisDataKind.Micronutrients)){
                                LoadMicroNutrientsAnalysisData(soilDict[soilAnalyseId], dataReader, unitId, value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigns one micronutrient value and its unit from the current row, creating the
        /// Micronutrients object on first use. Method ids -1 and 1 both become null. Only boron,
        /// copper, iron, manganese, molybdenum and zinc store a method. unitId.Value needs a unit
        /// on the row, either stored or the default. An element id not listed only leaves the
        /// object created.
        /// </summary>
        private static void LoadMicroNutrientsAnalysisData(SoilAnalysis analysis, SqlDataReader dataReader, Guid? unitId, decimal? value) {
            int? methodId = SqlQueryService.GetIntFromDataReader(dataReader, "AnalysisMethodId");
            methodId = methodId is -1 or 1 ? null : methodId;
            if (analysis.Micronutrients == null) {
                analysis.Micronutrients = new SoilAnalysisMicronutrients();
            }

            switch (SqlQueryService.GetIntFromDataReader(dataReader, "AnalysisDataId"))
            {
                case (int)MicronutrientsAnalysisDatas.Aluminium:
                    analysis.Micronutrients.Aluminum = value;
                    analysis.Micronutrients.AluminumUnitId = unitId.Value;
                    break;
                case (int)MicronutrientsAnalysisDatas.Arsenic:
                    analysis.Micronutrients.Arsenic = value;
                    analysis.Micronutrients.ArsenicUnitId = unitId.Value;
                    break;
                case (int)MicronutrientsAnalysisDatas.Boron:
                    analysis.Micronutrients.Boron = value;
                    analysis.Micronutrients.BoronUnitId = unitId.Value;
                    analysis.Micronutrients.BoronMethodId = methodId;
                    break;
                case (int)MicronutrientsAnalysisDatas.Cadmium:
                    analysis.Micronutrients.Cadmium = value;
                    analysis.Micronutrients.CadmiumUnitId = unitId.Value;
                    break;
                case (int)MicronutrientsAnalysisDatas.Chromium:
                    analysis.Micronutrients.Chromium = value;
                    analysis.Micronutrients.ChromiumUnitId = unitId.Value;
                    break;
                case (int)MicronutrientsAnalysisDatas.Copper:
                    analysis.Micronutrients.Copper = value;
                    analysis.Micronutrients.CopperUnitId = unitId.Value;
                    analysis.Micronutrients.CopperMethodId = methodId;
                    break;
                case (int)MicronutrientsAnalysisDatas.Iron:
                    analysis.Micronutrients.Iron = value;
                    analysis.Micronutrients.IronUnitId = unitId.Value;
                    analysis.Micronutrients.IronMethodId = methodId;
                    break;
                case (int)MicronutrientsAnalysisDatas.Lead:
                    analysis.Micronutrients.Lead = value;
                    analysis.Micronutrients.LeadUnitId = unitId.Value;
                    break;
                case (int)MicronutrientsAnalysisDatas.Manganese:
                    analysis.Micronutrients.Manganese = value;
                    analysis.Micronutrients.ManganeseUnitId = unitId.Value;
                    analysis.Micronutrients.ManganeseMethodId = methodId;
                    break;
                case (int)MicronutrientsAnalysisDatas.Mercury:
                    analysis.Micronutrients.Mercury = value;
                    analysis.Micronutrients.MercuryUnitId = unitId.Value;
                    break;
                case (int)MicronutrientsAnalysisDatas.Molybdenum:
                    analysis.Micronutrients.Molybdenum = value;
                    analysis.Micronutrients.MolybdenumUnitId = unitId.Value;
                    analysis.Micronutrients.MolybdenumMethodId = methodId;
                    break;
                case (int)MicronutrientsAnalysisDatas.Nickel:
                    analysis.Micronutrients.Nickel = value;
                    analysis.Micronutrients.NickelUnitId = unitId.Value;
                    break;
                case (int)MicronutrientsAnalysisDatas.Selenium:
                    analysis.Micronutrients.Selenium = value;
                    analysis.Micronutrients.SeleniumUnitId = unitId.Value;
                    break;
                case (int)MicronutrientsAnalysisDatas.Zinc:
                    analysis.Micronutrients.Zinc = value;
                    analysis.Micronutrients.ZincUnitId = unitId.Value;
                    analysis.Micronutrients.ZincMethodId = methodId;
                    break;
            }
        }

        /// <summary>
        /// Element counterpart of LoadMicroNutrientsAnalysisData, with the same method id handling.
        /// The ratios, both pH values, the inorganic part of clay and soluble salts have no unit.
        /// Magnesium, organic matter, phosphorus, potassium and total nitrogen also read the
        /// content class. The four nitrogen forms accept a missing unit and store Guid.Empty
        /// instead.
        /// </summary>
        private static void LoadElementsAnalysisData(SoilAnalysis analysis, SqlDataReader dataReader, Guid? unitId, decimal? value)
        {
            int? methodId = SqlQueryService.GetIntFromDataReader(dataReader, "AnalysisMethodId");
            methodId = methodId is -1 or 1 ? null : methodId;
            analysis.Elements ??= new SoilAnalysisElements();

            switch (SqlQueryService.GetIntFromDataReader(dataReader, "AnalysisDataId"))
            {
                case (int)ElementsAnalysisDatas.Calcium:
                    analysis.Elements.Calcium = value;
                    analysis.Elements.CalciumUnitId = unitId.Value;
                    break;
                case (int)ElementsAnalysisDatas.CationExchangeCapacity:
                    analysis.Elements.CEC = value;
                    analysis.Elements.CECUnitId = unitId.Value;
                    break;
                case (int)ElementsAnalysisDatas.CationExchangeCapacitySaturation:
                    analysis.Elements.CECSaturation = value;
                    analysis.Elements.CECSaturationUnitId = unitId.Value;
                    break;
                case (int)ElementsAnalysisDatas.CNRatio:
                    analysis.Elements.CNRatio = value;
                    break;
                case (int)ElementsAnalysisDatas.FreeCaCO3:
                    analysis.Elements.FreeCaCO3 = value;
                    analysis.Elements.FreeCaCO3UnitId = unitId.Value;
                    break;
                case (int)ElementsAnalysisDatas.H2OpH:
                    analysis.Elements.H2OpH = value;
                    break;
                case (int)ElementsAnalysisDatas.InorganicPartOfClay:
                    analysis.Elements.IPC = value;
                    break;
                case (int)ElementsAnalysisDatas.KClpH:
                    analysis.Elements.KClpH = value;
                    break;
                case (int)ElementsAnalysisDatas.KMgRatio:
                    analysis.Elements.KMgRatio = value;
                    break;
                case (int)ElementsAnalysisDatas.Magnesium:
                    analysis.Elements.Magnesium = value;
                    analysis.Elements.MagnesiumUnitId = unitId.Value;
                    analysis.Elements.MagnesiumElementClassId = SqlQueryService.GetIntFromDataReader(dataReader, "ElementContentClassId");
                    break;
                case (int)ElementsAnalysisDatas.OrganicMatter:
                    analysis.Elements.OrganicMatter = value;
                    analysis.Elements.OrganicMatterUnitId = unitId.Value;
                    analysis.Elements.OrganicMatterElementClassId = SqlQueryService.GetIntFromDataReader(dataReader, "ElementContentClassId");
                    break;
                case (int)ElementsAnalysisDatas.Phosphorus:
                    analysis.Elements.Phosphorus = value;
                    analysis.Elements.PhosphorusUnitId = unitId.Value;
                    // A null method leaves PhosphorusMethodId as it was instead of clearing it. On
                    // a freshly created Elements object, that means the property's default value.
                    if (methodId != null)
                    {
                        analysis.Elements.PhosphorusMethodId = (int)methodId;
                    }
                    analysis.Elements.PhosphorusElementClassId = SqlQueryService.GetIntFromDataReader(dataReader, "ElementContentClassId");
                    break;
                case (int)ElementsAnalysisDatas.Potassium:
                    analysis.Elements.Potassium = value;
                    analysis.Elements.PotassiumUnitId = unitId.Value;
                    analysis.Elements.PotassiumElementClassId = SqlQueryService.GetIntFromDataReader(dataReader, "ElementContentClassId");
                    break;
                case (int)ElementsAnalysisDatas.Sodium:
                    analysis.Elements.Sodium = value;
                    analysis.Elements.SodiumUnitId = unitId.Value;
                    break;
                case (int)ElementsAnalysisDatas.SolubleSalts:
                    analysis.Elements.SolubleSalts = value;
                    break;
                case (int)ElementsAnalysisDatas.Sulfur:
                    analysis.Elements.Sulfur = value;
                    analysis.Elements.SulfurUnitId = unitId.Value;
                    break;
                case (int)ElementsAnalysisDatas.TotalCaCO3:
                    analysis.Elements.TotalCaCO3 = value;
                    analysis.Elements.TotalCaCO3UnitId = unitId.Value;
                    break;
                case (int)ElementsAnalysisDatas.TotalCarbon:
                    analysis.Elements.TotalCarbon = value;
                    analysis.Elements.TotalCarbonUnitId = unitId.Value;
                    break;
                case (int)ElementsAnalysisDatas.TotalNitrogen:
                    analysis.Elements.TotalNitrogen = value;
                    analysis.Elements.TotalNitrogenUnitId = unitId.Value;
                    analysis.Elements.TotalNitrogenElementClassId = SqlQueryService.GetIntFromDataReader(dataReader, "ElementContentClassId");
                    break;
                case (int)ElementsAnalysisDatas.NitricN:
                    analysis.Elements.NitricN = value;
                    analysis.Elements.NitricNUnitId = unitId ?? Guid.Empty;
                    break;
                case (int)ElementsAnalysisDatas.AmmoniacalN:
                    analysis.Elements.AmmoniacalN = value;
                    analysis.Elements.AmmoniacalNUnitId = unitId ?? Guid.Empty;
                    break;
                case (int)ElementsAnalysisDatas.MineralN:
                    analysis.Elements.MineralN = value;
                    analysis.Elements.MineralNUnitId = unitId ?? Guid.Empty;
                    break;
                case (int)ElementsAnalysisDatas.OrganicN:
                    analysis.Elements.OrganicN = value;
                    analysis.Elements.OrganicNUnitId = unitId ?? Guid.Empty;
                    break;
            }
        }

        /// <summary>
        /// Phosphorus is the only element with a correction. Any other element id changes nothing
        /// beyond creating Elements. A null correction overwrites any earlier value with null.
        /// </summary>
        private static void LoadCorrectionElementsAnalysisData(SoilAnalysis analysis, SqlDataReader dataReader, decimal? value)
        {
            analysis.Elements ??= new SoilAnalysisElements();
            
            switch (SqlQueryService.GetIntFromDataReader(dataReader, "AnalysisDataId"))
            {
                case (int)ElementsAnalysisDatas.Phosphorus:
                    analysis.Elements.PhosphorusCorrection = value;
                    break;
            }
        }

        /// <summary>
        /// Granulometry counterpart of the element loader. It covers seven fractions, each with a
        /// required unit and no method or content class.
        /// </summary>
        private static void LoadGranulometricData(SoilAnalysis analysis, SqlDataReader dataReader, Guid? unitId, decimal? value)
        {
            analysis.Granulometry ??= new SoilAnalysisGranulometry();
            
            switch (SqlQueryService.GetIntFromDataReader(dataReader, "AnalysisDataId"))
            {
                case (int)GranulometricAnalysisDatas.Clay:
                    analysis.Granulometry.Clay = value;
                    analysis.Granulometry.ClayUnitId = unitId.Value;
                    break;
                case (int)GranulometricAnalysisDatas.CoarseSand:
                    analysis.Granulometry.CoarseSand = value;
                    analysis.Granulometry.CoarseSandUnitId = unitId.Value;
                    break;
                case (int)GranulometricAnalysisDatas.CoarseSilt:
                    analysis.Granulometry.CoarseSilt = value;
                    analysis.Granulometry.CoarseSiltUnitId = unitId.Value;
                    break;
                case (int)GranulometricAnalysisDatas.Cobble:
                    analysis.Granulometry.Cobble = value;
                    analysis.Granulometry.CobbleUnitId = unitId.Value;
                    break;
                case (int)GranulometricAnalysisDatas.FineSand:
                    analysis.Granulometry.FineSand = value;
                    analysis.Granulometry.FineSandUnitId = unitId.Value;
                    break;
                case (int)GranulometricAnalysisDatas.FineSilt:
                    analysis.Granulometry.FineSilt = value;
                    analysis.Granulometry.FineSiltUnitId = unitId.Value;
                    break;
                case (int)GranulometricAnalysisDatas.Gravel:
                    analysis.Granulometry.Gravel = value;
                    analysis.Granulometry.GravelUnitId = unitId.Value;
                    break;
            }
        }

        /// <summary>
        /// Runs the header query and builds one SoilAnalysis per row. The id is always read.
        /// Description, map object and business kind are read only when the action is not Remove
        /// and the Common level is set, which must match the columns
        /// ComputeLoadingSoilAnalysesQuery selects under that same flag. If the threshold lookup
        /// reports violations, an empty collection is returned without running the query.
        /// </summary>
        private static SoilAnalysisCollection LoadSoilAnalysesWithoutMeasure(SoilAnalysisFilter soilAnalysisFilter, LoadingLevel loadingLevel, HashSet<Guid> ids, SoilAnalysisInfoLevels soilAnalysisInfoLevels, BusinessResult businessResult, SyncAction syncAction, Connect connect, string loadSoilAnalysesQuery, UnitCollection unitCollection)
        {
            SoilAnalysisCollection soilAnalyses = new SoilAnalysisCollection();
            using (var command = connect.CreateSqlCommand(loadSoilAnalysesQuery))
            {
                command.Parameters.Clear();
                command.Parameters.AddRange(GetParametersForLoadingQuery(soilAnalysisFilter, loadingLevel, ids).ToArray());
                int thresholdValue = 0;
                if (soilAnalysisFilter != null)
                {
                    // A threshold is read when sync mode is set, tested here as a flag, or when
                    // the filter asks for it to be respected; otherwise 0 is passed on. The same
                    // value is later handed to SaveLastEntityId.
                    if ((soilAnalysisFilter.FilterInfoLevels & FilterInfoLevels.Sync) == FilterInfoLevels.Sync || soilAnalysisFilter.RespectThreshold)
                    {
                        BusinessResult br = new BusinessResult();
                        thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.SoilAnalysis, connect, br);
                        businessResult.Merge(br);
                    }
                }

                if (!businessResult.HasViolations())
                {
                    // CompleteQuery receives the table name, key column, threshold and filter, and
                    // works on the command before it executes. At this point the query text still
                    // holds keywords prefixed with @, such as @SELECT and @WHERE.
                    SqlQueryService.CompleteQuery(command, "PV.SoilAnalysis", "Id", thresholdValue, soilAnalysisFilter);

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // The key is read through the sync service's GetEntityId rather than
                            // the plain reader helper used for the other columns.
                            SoilAnalysis soilAnalyse = new SoilAnalysis
                            {
                                Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id"),
                            };

                            if ((syncAction != SyncAction.Remove) && (soilAnalysisInfoLevels & SoilAnalysisInfoLevels.Common) == SoilAnalysisInfoLevels.Common)
                            {
                                // The Date cast needs a non-null AnalysisDate, because casting a
                                // null DateTime? throws InvalidOperationException. Visibility is
                                // read as a small integer, and any non-zero value counts as
                                // visible.
                                soilAnalyse.Description = new SoilAnalysisDescription
                                {
                                    Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name"),
                                    Date = (DateTime)SqlQueryService.GetNullableDateFromDataReader(dataReader, "Date"),
                                    CollectDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "CollectDate"),
                                    Comment = SqlQueryService.GetStringFromDataReader(dataReader, "Comment"),
                                    Number = SqlQueryService.GetStringFromDataReader(dataReader, "Number"),
                                    IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "Visibility") != 0,
                                    LaboratoryId = SqlQueryService.GetGuidFromDataReader(dataReader, "LaboratoryId"),
                                    FarmGroupId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmGroupId"),
                                    ImageId = SqlQueryService.GetGuidFromDataReader(dataReader, "ImageId"),
                                    SamplingDepth = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SamplingDepth")
                                };
                                // Depth is stored in the base scale and divided by the factor of
                                // the unit whose symbol is cm. If no such unit exists, the depth
                                // becomes null.
                                if (soilAnalyse.Description.SamplingDepth != null) {
                                    soilAnalyse.Description.SamplingDepth =
                                        soilAnalyse.Description.SamplingDepth / GetUnitConversion(unitCollection, "cm");
                                }

                                soilAnalyse.MapObjectId = SqlQueryService.GetGuidFromDataReader(dataReader, "MapObjectId");
                                soilAnalyse.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(dataReader, "ObjectBusinessKindId");
                            }
                            soilAnalyses.Add(soilAnalyse);
                        }

                        if (soilAnalysisFilter != null && soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync)
                        {
                            // Only in sync mode are the loaded ids and the threshold passed to
                            // SaveLastEntityId, once all rows have been read.
                            SyncSqlQueryService.SaveLastEntityId(soilAnalyses, item => item.Id, thresholdValue);
                        }
                    }
                }
            }
            return soilAnalyses;
        }

        /// <summary>
        /// Computing Query Loading for Soil Analysis
        /// </summary>
        /// <param name="soilAnalysisFilter">Filtering for loading Soil Analysis</param>
        /// <param name="loadingLevel">Loading level</param>
        /// <param name="defaultFilterSettings">Filtering Settings</param>
        /// <param name="soilAnalysisInfoLevels">Level of information needed for User Preferences</param>
        /// <returns>Query String File</returns>
        private string ComputeLoadingSoilAnalysesQuery(SoilAnalysisFilter soilAnalysisFilter, LoadingLevel loadingLevel, DefaultFilterSettings defaultFilterSettings, SoilAnalysisInfoLevels soilAnalysisInfoLevels)
        {
            // Selects only the id unless the Common level is set. The extra columns use the
            // aliases that LoadSoilAnalysesWithoutMeasure reads by name (Date, Visibility,
            // MapObjectId and so on), so renaming an alias here breaks the reader.
            string queryString = "@SELECT DISTINCT PV.SoilAnalysis.Id";
            if ((soilAnalysisInfoLevels & SoilAnalysisInfoLevels.Common) == SoilAnalysisInfoLevels.Common)
            {
                queryString += @" , 
                                                PV.SoilAnalysis.FarmGroupId,
                                                PV.SoilAnalysis.LaboratoryId as LaboratoryId,
                                                PV.SoilAnalysis.AnalysisDate as Date,
                                                PV.SoilAnalysis.CollectDate as CollectDate,
                                                PV.SoilAnalysis.Name as Name,
                                                PV.SoilAnalysis.Number as Number,
                                                PV.SoilAnalysis.Comment as Comment,
                                                PV.SoilAnalysis.IsVisible as Visibility,
                                                PV.SoilAnalysis.ImageId as ImageId,
                                                PV.SoilAnalysis.MapObjectId as MapObjectId, 
                                                PV.Soilanalysis.SamplingDepth as SamplingDepth,
                                                PV.MapObject.ObjectBusinessKindId";
            }

            /*Passage des paramètres filtres pour les DefauoltFilterSettings*/
            soilAnalysisFilter.DefaultFilterSettings = defaultFilterSettings;

            /*Partie FROM chargement c'est celle qui est utiliser pour les requêtes d'administration des analyses */
            queryString += this.GetFromQueryForLoading(soilAnalysisFilter);

            // The default filter settings were copied onto the caller's filter just above, and the
            // filter keeps them after this call. The WHERE builder and
            // GetParametersForLoadingQuery both read them from the filter.
            queryString += this.GetWhereQueryForLoading(loadingLevel, soilAnalysisFilter);
                
            queryString += ";";
            return queryString;
        }

        /// <summary>
        /// Get From Query for loading
        /// </summary>
        /// <param name="soilAnalysisFilter">Filter with Concept chosen</param>
        /// <returns>Query String for From</returns>
        public string GetFromQueryForLoading(SoilAnalysisFilter soilAnalysisFilter)
        {
            // In sync mode the {0} placeholder becomes @, giving @FROM; otherwise it is empty. The
            // left join keeps analyses without a map object and supplies ObjectBusinessKindId,
            // which is null for them.
            string queryString = @" {0}FROM PV.SoilAnalysis
                                            LEFT OUTER JOIN PV.MapObject ON (PV.MapObject.DomainId = PV.SoilAnalysis.DomainId AND PV.MapObject.Id = PV.SoilAnalysis.MapObjectId ) ";

            string at = string.Empty;

            if (soilAnalysisFilter != null && soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync) {
                at = "@";
            }

            queryString = string.Format(CultureInfo.InvariantCulture, queryString, at);

            return queryString;
        }

        /// <summary>
        /// Get Where Query for loading
        /// </summary>
        /// <param name="loadingLevel">Level of loading</param>
        /// <param name="soilAnalysisFilter">Filter Describer</param>
        /// <returns>String Query</returns>
        private string GetWhereQueryForLoading(LoadingLevel loadingLevel, SoilAnalysisFilter soilAnalysisFilter)
        {
            // Builds the WHERE clause. The parameter names it uses must match those added by
            // GetParametersForLoadingQuery. Sync mode ignores the loading level and filters only
            // on visibility, farm groups and ids to load, with no @DomainId condition.
            string queryString = string.Empty;

            ParameterHelper.CheckNullParameter(soilAnalysisFilter, "soilAnalysisFilter");

            if (soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync)
            {
                queryString += " @WHERE ( PV.SoilAnalysis.IsVisible = 1";
                // When OnlyVisibleInList is false, the clause accepts both IsVisible values, 1 and
                // 0.
                if (!soilAnalysisFilter.SyncFilter.OnlyVisibleInList) {
                    queryString += " OR PV.SoilAnalysis.IsVisible = 0";
                }
                queryString += " )";

                // The farm-group condition is dropped for the Remove action even when farm groups
                // are given. GetParametersForLoadingQuery still adds @FarmGroupIds in that case.
                if (soilAnalysisFilter.SyncFilter.FarmGroupIds != null && soilAnalysisFilter.SyncFilter.FarmGroupIds.Any() && SyncSqlQueryService.CurrentSyncContext.SyncAction != SyncAction.Remove) {
                    queryString += " AND PV.SoilAnalysis.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                }

                if (soilAnalysisFilter.SyncFilter.IdsToLoad != null && soilAnalysisFilter.SyncFilter.IdsToLoad.Any())
                {
                    queryString += " AND PV.SoilAnalysis.Id IN (SELECT Id FROM @IdsToLoad)";
                }

                return queryString;
            }

            // Non-sync loads always filter on the current domain and then narrow by level:
            // HeavyDetail to one id, LightList to a list of ids, and any other level to the farm
            // groups of the default filter settings.
            queryString = " @WHERE PV.SoilAnalysis.DomainId = @DomainId";

            if (loadingLevel == LoadingLevel.HeavyDetail)
            {
                queryString += " AND PV.SoilAnalysis.Id = @Id";
            }
            else if (loadingLevel == LoadingLevel.LightList)
            {
                queryString += " AND PV.SoilAnalysis.Id IN (SELECT Id FROM @SoilAnalysesIds)";
            }
            else
            {
                // DefaultFilterSettings is dereferenced here, so this path requires it to be set.
                // A non-empty farm-group list filters on those groups. An empty or missing list
                // selects only analyses with no farm group.
                if (soilAnalysisFilter.DefaultFilterSettings.FarmGroupIds != null)
                {
                    if (soilAnalysisFilter.DefaultFilterSettings.FarmGroupIds.Count > 0)
                    {
                        queryString += " AND PV.SoilAnalysis.FarmGroupId IN (SELECT id FROM @FarmGroupIdList)";
                    }
                    else
                    {
                        queryString += " AND PV.SoilAnalysis.FarmGroupId IS NULL";
                    }
                }
                else
                {
                    queryString += " AND PV.SoilAnalysis.FarmGroupId IS NULL";
                }

                // IsVisible = 1 is added only when the settings ask to display only visible items.
                if (soilAnalysisFilter.DefaultFilterSettings != null && soilAnalysisFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
                {
                    queryString += " AND PV.SoilAnalysis.IsVisible = 1 ";
                }
            }
            return queryString;
        }

        /// <summary>
        /// Get Parameters for Loading Query
        /// </summary>
        /// <param name="soilAnalysisFilter">Soil Analysis Filter</param>
        /// <param name="loadingLevel">Level of Loading</param>
        /// <param name="ids">Possible Hash ids</param>
        /// <returns>List of SQL Param</returns>
        public static List<SqlParameter> GetParametersForLoadingQuery(FilterBase soilAnalysisFilter, LoadingLevel loadingLevel, HashSet<Guid> ids)
        {
            // The conditions here mirror GetWhereQueryForLoading, so every parameter the text
            // names is supplied. Sync mode adds only the farm-group and id tables, each only when
            // non-empty. Non-sync mode always adds the domain id. HeavyDetail then takes
            // ids.First(), which throws on an empty set. LightList passes the whole set, and other
            // levels add the farm-group list only when it is non-empty.
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (soilAnalysisFilter != null && soilAnalysisFilter.FilterInfoLevels == FilterInfoLevels.Sync)
            {
                if (soilAnalysisFilter.SyncFilter.FarmGroupIds != null && soilAnalysisFilter.SyncFilter.FarmGroupIds.Any())
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", soilAnalysisFilter.SyncFilter.FarmGroupIds));
                }
                if (soilAnalysisFilter.SyncFilter.IdsToLoad != null && soilAnalysisFilter.SyncFilter.IdsToLoad.Any())
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", soilAnalysisFilter.SyncFilter.IdsToLoad));
                }
            }
            else
            {
                parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (loadingLevel == LoadingLevel.HeavyDetail)
                {
                    parameters.Add(SqlQueryService.CreateGuidParameter("@Id", ids.First()));
                }
                else if (loadingLevel == LoadingLevel.LightList)
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@SoilAnalysesIds", ids));
                }
                else if (soilAnalysisFilter != null && soilAnalysisFilter.DefaultFilterSettings.FarmGroupIds != null && soilAnalysisFilter.DefaultFilterSettings.FarmGroupIds.Count > 0)
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIdList", soilAnalysisFilter.DefaultFilterSettings.FarmGroupIds));
                }
            }

            return parameters;
        }

        /// <summary>
        /// Loads the reference list of analysis data definitions: id, name from the resource
        /// column, min and max values, and default unit. The domain id comes from a different
        /// parameter helper than the rest of this class uses. On SqlException it returns null, with
        /// the error recorded in businessResult.
        /// </summary>
        public AnalysisDataCollection LoadAnalysisDatas(BusinessResult businessResult)
        {
            AnalysisDataCollection results = null;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (var connect = new Connect())
            {
                connect.Open();
                var queryString =
                    @" SELECT  PV_System.AnalysisData.Id as AnalysisDataId,
                                                    " + SqlQueryService.GetResourceString() + @" ,
                                                    PV_System.AnalysisData.MinValue as MinValue,
                                                    PV_System.AnalysisData.MaxValue as MaxValue,
                                                    PV.AnalysisData_Unit.UnitId as DefaultUnitId
                                            FROM PV_System.AnalysisData
                                            LEFT OUTER JOIN PV.AnalysisData_Unit ON (PV_System.AnalysisData.Id = PV.AnalysisData_Unit.AnalysisDataId
                                                                                            AND PV.AnalysisData_Unit.IsDefault = 1)
                                            WHERE PV_System.AnalysisData.DomainId = @DomainId;";
                try
                {
                    using (var command = connect.CreateSqlCommand(queryString))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                        results = new AnalysisDataCollection();
                        using (var dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                AnalysisData analysisData = new AnalysisData();

                                analysisData.Id = SqlQueryService.GetIntFromDataReader(dataReader, "AnalysisDataId");
                                analysisData.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                analysisData.MinValue = SqlQueryService.GetDecimalFromDataReader(dataReader, "MinValue");
                                analysisData.MaxValue = SqlQueryService.GetDecimalFromDataReader(dataReader, "MaxValue");
                                analysisData.DefaultUnitId = SqlQueryService.GetGuidFromDataReader(dataReader, "DefaultUnitId");

                                results.Add(analysisData);
                            }
                        }
                    }
                }
                catch (SqlException exception)
                {
                    new SqlDataExceptionHandlerSoilAnalysis().Analyze(exception, businessResult);
                    return null;
                }
            }
            return results;
        }

        /// <summary>
        /// Loads all units at the default info level, copying the caller's filter info levels so
        /// that sync mode applies to the unit load too. While a sync context exists, its loading
        /// mode is switched to PartialSync for the load and then restored to the saved value.
        /// Without a sync context the saved value is not used.
        /// </summary>
        private static UnitCollection GetSoilAnalysisUnits(SoilAnalysisFilter soilAnalysisFilter, BusinessResult businessResult)
        {
            LoadingMode savedLoadingMode = LoadingMode.PartialSync;
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            var filter = new UnitFilter {
                UnitInfoLevel = UnitsInfoLevels.Default,
                DefaultFilterSettings = new DefaultFilterSettings()
            };
            if (soilAnalysisFilter != null) {
                filter.FilterInfoLevels = soilAnalysisFilter.FilterInfoLevels;
            }

            if (SyncSqlQueryService.CurrentSyncContext != null) {
                savedLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.PartialSync;
            }

            var unitCollection = new UnitDalService().LoadUnits(filter, businessResult);

            if (SyncSqlQueryService.CurrentSyncContext != null) {
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = savedLoadingMode;
            }

            return unitCollection;
        }

        /// <summary>
        /// One flat row per analysis and element, in the shape written into the analysis data
        /// table-valued parameter. Value is already in the base scale. UnitId is Guid.Empty for
        /// elements without a unit.
        /// </summary>
        internal class SoilAnalyseItem
        {
            public Guid Id;
            public int ElementId;
            public int MethodId;
            public Guid UnitId;
            public int? ElementContentClassId;
            public decimal? Value;
        }

        /// <summary>
        /// Short form for elements with neither a content class nor a method; it passes null and
        /// NA.
        /// </summary>
        private static SoilAnalyseItem BuildSoilAnalysisItem(Dictionary<Guid, Unit> units, Guid analyseId, int elementId, decimal? value, Guid unitId)
        {
            return BuildSoilAnalysisItem(units, analyseId, elementId, value, unitId, null, (int)AnalysisDataMethodIdValues.NA);
        }

        /// <summary>
        /// Converts a displayed value to the base scale by multiplying it by its unit's factor, the
        /// inverse of the division on load: 25 with a factor of 10 is stored as 250. An empty unit
        /// leaves the value unchanged, and a null value stays null whatever the unit. A unit id
        /// missing from units makes .Value throw InvalidOperationException.
        /// </summary>
        private static SoilAnalyseItem BuildSoilAnalysisItem(Dictionary<Guid, Unit> units, Guid analyseId, int elementId, decimal? value, Guid unitId, int? elementContentClassId, int methodId)
        {
            SoilAnalyseItem analyseItem = new SoilAnalyseItem();

            analyseItem.Id = analyseId;
            if (value != null)
            {
                if (GuidHelper.IsNullOrEmpty(unitId)){
                    analyseItem.Value = value.Value;
                }
                else{
                    analyseItem.Value = value.Value * GetUnitConversion(units, unitId).Value;
                }
            }
            else{
                analyseItem.Value = null;
            }
            analyseItem.ElementId = elementId;
            analyseItem.UnitId = unitId;
            analyseItem.ElementContentClassId = elementContentClassId;
            analyseItem.MethodId = methodId;
            return analyseItem;
        }

        /// <summary>
        /// Emits 23 items for each analysis that has Elements, one per element, including elements
        /// whose value is null. Those null items let MergeSoilAnalyzesData delete stored rows.
        /// Analyses without Elements contribute nothing here.
        /// </summary>
        private static List<SoilAnalyseItem> BuildSoilAnalysisElements(IList<SoilAnalysis> analysis, Dictionary<Guid, Unit> units)
        {
            var analyseItems = new List<SoilAnalyseItem>();

            foreach (var soilAnalyse in analysis.Where(a => a.Elements != null))
            {
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Calcium, soilAnalyse.Elements.Calcium, soilAnalyse.Elements.CalciumUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.CationExchangeCapacity, soilAnalyse.Elements.CEC, soilAnalyse.Elements.CECUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.CationExchangeCapacitySaturation, soilAnalyse.Elements.CECSaturation, soilAnalyse.Elements.CECSaturationUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.CNRatio, soilAnalyse.Elements.CNRatio, Guid.Empty));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.FreeCaCO3, soilAnalyse.Elements.FreeCaCO3, soilAnalyse.Elements.FreeCaCO3UnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.H2OpH, soilAnalyse.Elements.H2OpH, Guid.Empty));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.InorganicPartOfClay, soilAnalyse.Elements.IPC, Guid.Empty));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.KClpH, soilAnalyse.Elements.KClpH, Guid.Empty));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.KMgRatio, soilAnalyse.Elements.KMgRatio, Guid.Empty));
                // A content class of null, 0 or -1 is written as null. Magnesium, organic matter,
                // phosphorus, potassium and total nitrogen are the only elements sent with a
                // class.
                analyseItems.Add(BuildSoilAnalysisItem(
                    units, soilAnalyse.Id, (int)AnalysisDataValue.Magnesium, soilAnalyse.Elements.Magnesium,
                    soilAnalyse.Elements.MagnesiumUnitId,
                    soilAnalyse.Elements.MagnesiumElementClassId is null or 0 or -1 ? null : soilAnalyse.Elements.MagnesiumElementClassId, (int)AnalysisDataMethodIdValues.NA));
                analyseItems.Add(BuildSoilAnalysisItem(
                    units, soilAnalyse.Id, (int)AnalysisDataValue.OrganicMatter, soilAnalyse.Elements.OrganicMatter,
                    soilAnalyse.Elements.OrganicMatterUnitId,
                    soilAnalyse.Elements.OrganicMatterElementClassId is null or 0 or -1 ? null : soilAnalyse.Elements.OrganicMatterElementClassId, (int)AnalysisDataMethodIdValues.NA));
                // Phosphorus is the only element with a method. A method id of 0 is written as NA.
                analyseItems.Add(BuildSoilAnalysisItem(
                    units, soilAnalyse.Id, (int)AnalysisDataValue.Phosphorus, soilAnalyse.Elements.Phosphorus,
                    soilAnalyse.Elements.PhosphorusUnitId,
                    soilAnalyse.Elements.PhosphorusElementClassId is null or 0 or -1 ? null : soilAnalyse.Elements.PhosphorusElementClassId, soilAnalyse.Elements.PhosphorusMethodId==0 ? (int)AnalysisDataMethodIdValues.NA : soilAnalyse.Elements.PhosphorusMethodId));
                analyseItems.Add(BuildSoilAnalysisItem(
                    units, soilAnalyse.Id, (int)AnalysisDataValue.Potassium, soilAnalyse.Elements.Potassium,
                    soilAnalyse.Elements.PotassiumUnitId,
                    soilAnalyse.Elements.PotassiumElementClassId is null or 0 or -1 ? null : soilAnalyse.Elements.PotassiumElementClassId, (int)AnalysisDataMethodIdValues.NA));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Sodium, soilAnalyse.Elements.Sodium, soilAnalyse.Elements.SodiumUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.SolubleSalts, soilAnalyse.Elements.SolubleSalts, Guid.Empty));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Sulfur, soilAnalyse.Elements.Sulfur, soilAnalyse.Elements.SulfurUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.TotalCaCO3, soilAnalyse.Elements.TotalCaCO3, soilAnalyse.Elements.TotalCaCO3UnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.TotalCarbon, soilAnalyse.Elements.TotalCarbon, soilAnalyse.Elements.TotalCarbonUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(
                    units, soilAnalyse.Id, (int)AnalysisDataValue.TotalNitrogen, soilAnalyse.Elements.TotalNitrogen,
                    soilAnalyse.Elements.TotalNitrogenUnitId,
                    soilAnalyse.Elements.TotalNitrogenElementClassId is null or 0 or -1 ? null : soilAnalyse.Elements.TotalNitrogenElementClassId, (int)AnalysisDataMethodIdValues.NA));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.NitricN, soilAnalyse.Elements.NitricN, soilAnalyse.Elements.NitricNUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.AmmoniacalN, soilAnalyse.Elements.AmmoniacalN, soilAnalyse.Elements.AmmoniacalNUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.MineralN, soilAnalyse.Elements.MineralN, soilAnalyse.Elements.MineralNUnitId));
                analyseItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.OrganicN, soilAnalyse.Elements.OrganicN, soilAnalyse.Elements.OrganicNUnitId));
            }

            return analyseItems;
        }

        /// <summary>
        /// Seven items for each analysis that has Granulometry, null values included; analyses
        /// without it contribute none.
        /// </summary>
        private static List<SoilAnalyseItem> BuildSoilAnalysisGranulometries(IList<SoilAnalysis> analysis, Dictionary<Guid, Unit> units)
        {
            var analyzeItems = new List<SoilAnalyseItem>();

            foreach (var soilAnalyse in analysis.Where(a => a.Granulometry != null))
            {
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Clay, soilAnalyse.Granulometry.Clay, soilAnalyse.Granulometry.ClayUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.CoarseSand, soilAnalyse.Granulometry.CoarseSand, soilAnalyse.Granulometry.CoarseSandUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.CoarseSilt, soilAnalyse.Granulometry.CoarseSilt, soilAnalyse.Granulometry.CoarseSiltUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Cobble, soilAnalyse.Granulometry.Cobble, soilAnalyse.Granulometry.CobbleUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.FineSand, soilAnalyse.Granulometry.FineSand, soilAnalyse.Granulometry.FineSandUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.FineSilt, soilAnalyse.Granulometry.FineSilt, soilAnalyse.Granulometry.FineSiltUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Gravel, soilAnalyse.Granulometry.Gravel, soilAnalyse.Granulometry.GravelUnitId));
            }
            return analyzeItems;
        }

        /// <summary>
        /// Fourteen items for each analysis that has Micronutrients. Boron, copper, iron,
        /// manganese, molybdenum and zinc pass their method id, or NA when it is null. The others
        /// use the short overload.
        /// </summary>
        private static List<SoilAnalyseItem> BuildSoilAnalysisMicronutrients(IList<SoilAnalysis> analysis, Dictionary<Guid, Unit> units)
        {
            var analyzeItems = new List<SoilAnalyseItem>();

            foreach (var soilAnalyse in analysis.Where(a => a.Micronutrients != null))
            {
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Aluminum, soilAnalyse.Micronutrients.Aluminum, soilAnalyse.Micronutrients.AluminumUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Arsenic, soilAnalyse.Micronutrients.Arsenic, soilAnalyse.Micronutrients.ArsenicUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Boron, soilAnalyse.Micronutrients.Boron, soilAnalyse.Micronutrients.BoronUnitId, null, soilAnalyse.Micronutrients.BoronMethodId != null ? soilAnalyse.Micronutrients.BoronMethodId.Value : (int)AnalysisDataMethodIdValues.NA));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Cadmium, soilAnalyse.Micronutrients.Cadmium, soilAnalyse.Micronutrients.CadmiumUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Chromium, soilAnalyse.Micronutrients.Chromium, soilAnalyse.Micronutrients.ChromiumUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Copper, soilAnalyse.Micronutrients.Copper, soilAnalyse.Micronutrients.CopperUnitId, null, soilAnalyse.Micronutrients.CopperMethodId != null ? soilAnalyse.Micronutrients.CopperMethodId.Value : (int)AnalysisDataMethodIdValues.NA));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Iron, soilAnalyse.Micronutrients.Iron, soilAnalyse.Micronutrients.IronUnitId, null, soilAnalyse.Micronutrients.IronMethodId != null ? soilAnalyse.Micronutrients.IronMethodId.Value : (int)AnalysisDataMethodIdValues.NA));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Lead, soilAnalyse.Micronutrients.Lead, soilAnalyse.Micronutrients.LeadUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Manganese, soilAnalyse.Micronutrients.Manganese, soilAnalyse.Micronutrients.ManganeseUnitId, null, soilAnalyse.Micronutrients.ManganeseMethodId != null ? soilAnalyse.Micronutrients.ManganeseMethodId.Value : (int)AnalysisDataMethodIdValues.NA));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Mercury, soilAnalyse.Micronutrients.Mercury, soilAnalyse.Micronutrients.MercuryUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Molybdenum, soilAnalyse.Micronutrients.Molybdenum, soilAnalyse.Micronutrients.MolybdenumUnitId, null, soilAnalyse.Micronutrients.MolybdenumMethodId != null ? soilAnalyse.Micronutrients.MolybdenumMethodId.Value : (int)AnalysisDataMethodIdValues.NA));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Nickel, soilAnalyse.Micronutrients.Nickel, soilAnalyse.Micronutrients.NickelUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Selenium, soilAnalyse.Micronutrients.Selenium, soilAnalyse.Micronutrients.SeleniumUnitId));
                analyzeItems.Add(BuildSoilAnalysisItem(units, soilAnalyse.Id, (int)AnalysisDataValue.Zinc, soilAnalyse.Micronutrients.Zinc, soilAnalyse.Micronutrients.ZincUnitId, null, soilAnalyse.Micronutrients.ZincMethodId != null ? soilAnalyse.Micronutrients.ZincMethodId.Value : (int)AnalysisDataMethodIdValues.NA));
            }
            return analyzeItems;
        }

        /// <summary>
        /// Concatenates the three groups. An analysis missing a group has no items for it, so the
        /// merge does not touch its stored rows of that group.
        /// </summary>
        private static List<SoilAnalyseItem> BuildSoilAnalysisItem(IList<SoilAnalysis> analysis, Dictionary<Guid, Unit> units)
        {
            var analyzeItems = new List<SoilAnalyseItem>();
            analyzeItems.AddRange(BuildSoilAnalysisElements(analysis, units));
            analyzeItems.AddRange(BuildSoilAnalysisGranulometries(analysis, units));
            analyzeItems.AddRange(BuildSoilAnalysisMicronutrients(analysis, units));
            return analyzeItems;
        }

        /// <summary>
        /// Upserts one header per analysis, keyed by domain and id. Existing rows have every column
        /// overwritten, IsVisible included. Headers missing from the list are never deleted. The
        /// depth goes in with the cm conversion factor, and .Value throws if no unit has the symbol
        /// cm.
        /// </summary>
        private static void MergeSoilAnalyzes(IList<SoilAnalysis> analyzes, UnitCollection units, Connect connect, BusinessResult businessResult)
        {
            String query = @"
merge into PV.SoilAnalysis dst
using
(
    select Id, ImageId, MapObjectId, FarmGroupId, LaboratoryId, AnalysisDate, CollectDate, Name, Number, SamplingDepth, Comment, IsVisible
    from @soilAnalysis
) as src 
    on dst.domainId = @DomainId
        and dst.Id = src.Id
    when not matched then insert (Id, ImageId, DomainId, MapObjectId, FarmGroupId, LaboratoryId, AnalysisDate, CollectDate, Name, Number, SamplingDepth, Comment, IsVisible)
        values (src.Id, src.ImageId, @DomainId, src.MapObjectId, src.FarmGroupId, src.LaboratoryId, src.AnalysisDate, src.CollectDate, src.Name, src.Number, src.SamplingDepth, src.Comment, src.IsVisible)
    when matched then update set ImageId = src.ImageId,
        DomainId = @DomainId,
        MapObjectId = src.MapObjectId,
        FarmGroupId = src.FarmGroupId,
        LaboratoryId = src.LaboratoryId,
        AnalysisDate = src.AnalysisDate,
        CollectDate = src.CollectDate,
        Name = src.Name,
        Number = src.Number,
        SamplingDepth = src.SamplingDepth,
        Comment = src.Comment,
        IsVisible = src.IsVisible;
";

            using (var data = SoilAnalysisTable.Create()) {
                SoilAnalysisTable.Insert(data, analyzes, GetUnitConversion(units, "cm").Value);
                SqlQueryService.ExecuteNonQuery(query, connect, businessResult, 
                    SqlQueryService.CreateDataTableParameter("@soilAnalysis", "PV.SoilAnalysisTableType", data),
                    SqlQueryService.CreateDomainIdParameter());
            }
        }

        /// <summary>
        /// Upserts one row per analysis and element from the flat items. A source row counts if it
        /// has a value, a content class, a method other than null or 1, or a unit that differs from
        /// an existing default unit. A counting row is inserted or updates the stored row. A stored
        /// row whose source counts for nothing is deleted. For example, a null value with no class,
        /// the default unit and method 1 deletes the stored row.
        /// </summary>
        private static void MergeSoilAnalyzesData(IList<SoilAnalysis> analyzes, Dictionary<Guid, Unit> units, Connect connect, BusinessResult businessResult)
        {
            String query = @"
merge into PV.SoilAnalysis_AnalysisData dst
using (
    select sa.SoilAnalysisId
            , sa.AnalysisDataId
            , sa.AnalysisMethodId
            , sa.UnitId
            , sa.ElementContentClassId
            , sa.AnalysisValue
            , IIF(sa.AnalysisValue is null,0,1) HasValue
            , IIF(sa.ElementContentClassId is null, 0, 1) HasElementContentClassId
            , IIF(au.UnitId is null OR sa.UnitId = au.UnitId, 0, 1) HasUnitChanged
            , IIF(sa.AnalysisMethodId is null or sa.AnalysisMethodId = 1, 0, 1) HasAnalysisMethod
    from @soilAnalysis_AnalysisData sa     
    left outer join pv.AnalysisData_Unit au on sa.AnalysisDataId = au.AnalysisDataId and au.IsDefault = 1
    ) as src
    on dst.domainId = @DomainId and dst.SoilAnalysisId = src.SoilAnalysisId and dst.AnalysisDataId = src.AnalysisDataId
    when not matched and (src.HasValue = 1 or src.HasElementContentClassId = 1 or src.HasUnitChanged =1 or src.HasAnalysisMethod = 1) then insert (SoilAnalysisId, AnalysisDataId, AnalysisMethodId, UnitId, ElementContentClassId, DomainId, AnalysisValue) values (src.SoilAnalysisId, src.AnalysisDataId, src.AnalysisMethodId, src.UnitId, src.ElementContentClassId, @DomainId, src.AnalysisValue)
    when matched and (src.HasValue = 1 or src.HasElementContentClassId = 1 or src.HasUnitChanged =1 or src.HasAnalysisMethod = 1) then update set AnalysisMethodId = src.AnalysisMethodId, UnitId = src.UnitId, ElementContentClassId = src.ElementContentClassId, AnalysisValue = src.AnalysisValue
    when matched and (src.HasValue = 0 and src.HasElementContentClassId = 0 and src.HasUnitChanged =0 and src.HasAnalysisMethod = 0) then delete;

    delete dst from PV.SoilAnalysis_AnalysisData dst
    inner join @ElementIds e on e.Value1 = dst.SoilAnalysisId and e.Value2 = dst.AnalysisDataId
    left outer join (
        select SoilAnalysisId, AnalysisDataId, @DomainId as DomainId from @soilAnalysis_AnalysisData
    ) src
    on dst.SoilAnalysisId = src.SoilAnalysisId and dst.AnalysisDataId = src.AnalysisDataId and dst.DomainId = @DomainId
    where dst.SoilAnalysisId IN (select Id from @SoilAnalysisIds) and src.SoilAnalysisId is null and dst.DomainId = @DomainId;
";
            using (var dt = SoilAnalysisDataTable.Create()) {
                // The same item list feeds both the table-valued data and the analysis-and-element
                // pairs passed as @ElementIds.
                var items = BuildSoilAnalysisItem(analyzes, units);
                SoilAnalysisDataTable.Insert(dt, items);
                SqlQueryService.ExecuteNonQuery(query, connect, businessResult,
                    SqlQueryService.CreateDataTableParameter("@soilAnalysis_AnalysisData", "PV.SoilAnalysis_AnalysisDataTableType", dt),
                    SqlQueryService.CreateGuidTableParameter("@SoilAnalysisIds", analyzes.Select(item => item.Id)),
                    SqlQueryService.CreateNListParameter("@ElementIds", items.Select(x => Tuple.Create(x.Id, x.ElementId))),
                    SqlQueryService.CreateDomainIdParameter());
            }
        }

        /// <summary>
        /// Applies the same pattern to corrections. A non-null correction is inserted or updated, a
        /// null one deletes the stored row, and a null with no stored row does nothing. Items come
        /// only from analyses that have Elements, one phosphorus item each.
        /// </summary>
        private static void MergeSoilAnalyzesDataCorrection(IList<SoilAnalysis> analyzes, Connect connect, BusinessResult businessResult)
        {
            String query = @"
merge into PV.SoilAnalysis_AnalysisDataCorrection dst
using (
    select Value1 as SoilAnalysisId
            , Value2 as AnalysisDataId
            , Value3 as Correction
            , IIF(Value3 is null,0,1) HasValue
    from @SoilAnalysis_AnalysisDataCorrection) as src 
    on dst.domainId = @DomainId
        and dst.SoilAnalysisId = src.SoilAnalysisId
        and dst.AnalysisDataId = src.AnalysisDataId
    when not matched and src.HasValue = 1 then insert (SoilAnalysisId, AnalysisDataId, DomainId, Correction) values (src.SoilAnalysisId, src.AnalysisDataId, @DomainId, src.Correction)
    when matched and src.HasValue = 1 then update set Correction = src.Correction
    when matched and src.HasValue = 0 then delete;

    delete dst from PV.SoilAnalysis_AnalysisDataCorrection dst
    inner join @ElementIds e on e.Value1 = dst.SoilAnalysisId and e.Value2 = dst.AnalysisDataId
    left outer join (
        select Value1 as SoilAnalysisId, Value2 as AnalysisDataId, @DomainId as DomainId from @SoilAnalysis_AnalysisDataCorrection
    ) src
    on dst.SoilAnalysisId = src.SoilAnalysisId and dst.AnalysisDataId = src.AnalysisDataId and dst.DomainId = @DomainId
    where dst.SoilAnalysisId IN (select Id from @SoilAnalysisIds) and src.SoilAnalysisId is null and dst.DomainId = @DomainId;";

            var items = BuildSoilAnalyzesCorrectionItem(analyzes);

            // @SoilAnalysisIds lists every analysis in the call, including those without Elements,
            // while both tuple parameters hold only the pairs that have a correction item.
            SqlQueryService.ExecuteNonQuery(query, connect, businessResult,
                SqlQueryService.CreateNListParameter("@SoilAnalysis_AnalysisDataCorrection", items.Select(x => Tuple.Create(x.Item1, x.Item2, x.Item3))),
                SqlQueryService.CreateGuidTableParameter("@SoilAnalysisIds", analyzes.Select(item => item.Id)),
                SqlQueryService.CreateNListParameter("@ElementIds", items.Select(x => Tuple.Create(x.Item1, x.Item2))),
                SqlQueryService.CreateDomainIdParameter());
        }

        /// <summary>
        /// Requires Elements to be non-null; BuildSoilAnalyzesCorrectionItem filters on that before
        /// calling. The correction is passed as is, with no unit conversion.
        /// </summary>
        private static List<Tuple<Guid, int, decimal?>> BuildSoilAnalysisCorrectionItem(SoilAnalysis analysis)
        {
            return new List<Tuple<Guid, int, decimal?>> { {
                    Tuple.Create(analysis.Id, (int)ElementsAnalysisDatas.Phosphorus, analysis.Elements.PhosphorusCorrection)}
            };
        }

        private static List<Tuple<Guid, int, decimal?>> BuildSoilAnalyzesCorrectionItem(IList<SoilAnalysis> analyzes)
        {
            var corrections = new List<Tuple<Guid, int, decimal?>>();

            foreach (var analysis in analyzes.Where(item => item.Elements != null))
            {
                corrections.AddRange(BuildSoilAnalysisCorrectionItem(analysis));
            }
            return corrections;
        }

        /// <summary>
        /// Returns the factor of the first unit with this symbol, or null when the collection is
        /// null or no unit matches. Callers either divide by it, which then gives null, or take
        /// .Value, which then throws.
        /// </summary>
        private static decimal? GetUnitConversion(UnitCollection unitCollection, string symbol)
        {
            Unit unit = unitCollection?.FirstOrDefault(item => item.Symbol == symbol);
            return unit?.Conversion;
        }

        /// <summary>
        /// Same lookup by id, scanning the collection on every call. LoadSoilAnalysesMeasures calls
        /// it once per row that has both a unit and a value.
        /// </summary>
        private static decimal? GetUnitConversion(UnitCollection unitCollection, Guid unitId)
        {
            Unit unit = unitCollection?.FirstOrDefault(item => item.Id == unitId);
            return unit?.Conversion;
        }

        /// <summary>
        /// Dictionary lookup used on the write path; an id that is not present gives null.
        /// </summary>
        private static decimal? GetUnitConversion(Dictionary<Guid, Unit> units, Guid unitId)
        {
            return units.TryGetValue(unitId, out Unit unit) ? unit.Conversion : null;
        }
    }
}

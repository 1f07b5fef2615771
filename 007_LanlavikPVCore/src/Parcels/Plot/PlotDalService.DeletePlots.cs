/*
 * Deletes a set of plots and every record tied to them, all inside one transaction scope.
 * DeletePlots drives the work. It checks its arguments and collects the dependent plots. It then
 * invalidates the economic plan and clears specifications. Dependent plots are either deleted
 * recursively or passed to UpdateMainPlotIds, depending on FilterInfoLevels. Next it calls the
 * private helpers in this file, and services elsewhere, to clear each child table before the
 * PV.Plot DELETE. Last come map objects, economic values, supports, identifier associations and
 * crop-cycle recomputation. All steps share one connection and one BusinessResult. Most helpers
 * return at once when an earlier step recorded a violation, and the scope is completed only when
 * no violation remains.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Economic.OtherCreditCost;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Core.Guidance;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Mileos;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Classe de gestion des données des parcelles en base de données.
    /// </summary>
    public partial class PlotDalService
    {
        /// <summary>
        /// Supprime la parcelle avec le Id précisé en paramètre.
        /// </summary>
        /// <param name="plotFilter">The Plot filter.</param>
        /// <param name="plotIds">The plot ids.</param>
        /// <param name="deleteKinds">The delete kinds.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        public static void DeletePlots(PlotFilter plotFilter, HashSet<Guid> plotIds, DeleteKinds deleteKinds, ConnectBase connect, BusinessResult businessResult)
        {
            // Arguments are checked before any transaction scope or connection is opened.
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            ParameterHelper.CheckNullParameter(deleteKinds, "deleteKinds");
            ParameterHelper.CheckNullParameter(plotFilter, "plotFilter");

            // The flag passed here is true exactly when the filter is in OnlyId mode, the mode
            // that changes how dependent plots and map objects are handled further down.
            SyncSqlQueryService.CheckSyncNullParameter(plotFilter.FilterInfoLevels == FilterInfoLevels.OnlyId);

            // A null result is replaced by a local one so the HasViolations checks below always
            // have an object; violations recorded in it are then not visible to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty set returns before a transaction scope or connection is created, so nothing
            // is touched.
            if (plotIds.Count == 0)
                return;

            // begin transaction : this function is not bubble functions
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The local connection is used by every step below and released in the finally
                // block through DisposeConnectLocal, which receives both this connection and the
                // caller's.
                ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Récupère les surfaces dépendantes
                    HashSet<Guid> depPlotIds = GetDependencyPlotIds(plotIds, connectLocal, businessResult);

                    // on passe la planif itinéraire en état non valide sur toutes les parcelles concernées
                    InvalidateEconomic(plotIds, connectLocal, businessResult);

                    // Save specifications because they are not managed only by plot
                    SaveSpecifications(plotIds.Select(id => new Common.Parcels.Plot.Plot { Id = id, PlotSpecifications = new List<PlotSpecification>() }).ToList(), DalOperations.Update, connectLocal, businessResult);

                    // Returning here leaves the using block without calling Complete, so disposing
                    // the TransactionScope rolls back the economic invalidation and specification
                    // update already done.
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // supprime la relation avec les surfaces dépendantes
                    if (depPlotIds.Count > 0)
                    {
                        // Example: deleting plot A, which has dependants B and C. In full mode, B
                        // and C go through this same method first, including their own dependants.
                        // In OnlyId mode they are passed to UpdateMainPlotIds instead and are not
                        // deleted.
                        if (plotFilter.FilterInfoLevels != FilterInfoLevels.OnlyId) // si on ne veut pas seulement les Id => suppression de la base des parcelles dépendante
                        {
                            DeletePlots(plotFilter, depPlotIds, deleteKinds, connectLocal, businessResult);
                        }
                        else // sinon on met à jour les plotId dans le filtre et la requete Mainplot plus bas ne sera pas exécutée 
                        {
                            // on passe en master toutes les parcelles qui sont liées aux parcelles en cours de suppression
                            Dictionary<Guid, Guid> oldNewIds = new Dictionary<Guid, Guid>();

                            // Each dependent id is mapped to itself, so the dictionary's old and
                            // new ids are identical for every entry.
                            foreach (Guid id in depPlotIds)
                            {
                                oldNewIds.Add(id, id);
                            }

                            // Runs on the same local connection and result, so its failures stop
                            // the later steps through IsSuccess and HasViolations.
                            UpdateMainPlotIds(plotFilter, oldNewIds, connectLocal, businessResult);
                        }
                    }

                    // Crop-cycle information for the dependants is read while the plots still
                    // exist; it is kept in cropCycleInfos and only applied after the deletions, at
                    // the recomputation step near the end.
                    List<Tuple<Guid, CropCycle>> cropCycleInfos = CropCycleStartDateComputer.ExecuteOnDependant(plotIds, connectLocal, businessResult);

                    // Locks Plot rows for integrity constraints #19406
                    LockPlotRows(plotIds, connectLocal, businessResult);

                    // Sets PreviousPlotId to null #19360
                    UpdatePreviousPlotOnDelete(plotIds, connectLocal, businessResult);

                    // Datacharact apply, suppression des valeurs de DataCharacteristic => doit être fait avant la suppression du support car support -> valeur DC
                    DataCharacteristicDalHelper.DeleteDataCharacteristics(Common.Concept.Plot, new HashSet<Guid>(plotIds), connectLocal, businessResult);

                    // From here on, rows in tables keyed by these plot ids are removed before the
                    // PV.Plot DELETE further down; each call gets the same local connection and
                    // result.
                    FertiService.DeleteActionPlotResults(plotIds, connectLocal, businessResult);

                    DeletePlotZNTSpreadingSurfaces(plotIds, connectLocal, businessResult);

                    PlotCadastralPlotDalService.DeletePlotCadastralPlots(plotIds, connectLocal, businessResult);

                    Dictionary<Guid, List<Guid>> harvestYearsByFarm;
                    // Récupération des supports pour supprimer les infos plot et les identifiants dans le mode "OnlyId"
                    HashSet<Guid> supportIds = GetSupportIdsByPlotIds(plotIds, connectLocal, businessResult, out harvestYearsByFarm);

                    // When the support query failed, supportIds is null and a violation is
                    // recorded; stopping here keeps that null out of the support-based deletions
                    // below.
                    if (businessResult.HasViolations())
                    {
                        return;
                    }

                    // Action data is removed by support id, not plot id, using the ids read just
                    // above.
                    DeletePlotInActions(plotFilter, supportIds, deleteKinds, connectLocal, businessResult);

                    // Ferti plots, reference lines and free guidance receive the filter so that
                    // its FilterInfoLevels (and, for guidance, its SyncFilter) reach their own
                    // delete logic.
                    DeleteFertiPlots(plotFilter, plotIds, connectLocal, businessResult);

                    DeleteReferenceLines(plotFilter, plotIds, connectLocal, businessResult);

                    DeleteFreeGuidance(plotFilter, plotIds, connectLocal, businessResult);

                    // Takes both the support ids and the plot ids read above.
                    OtherCreditCostDalService.DeleteSupportsAndInvalidateEconomicItemValue(supportIds, plotIds, connectLocal, businessResult);

                    DeletePlotPACAssociation(plotIds, connectLocal, businessResult);

                    DeletePlotPAC(plotIds, connectLocal, businessResult);

                    // The ZNT variant takes a List, so a copy of the id set is built for it.
                    DeleteExcludedArea(connectLocal, businessResult, plotIds);
                    DeleteExcludedZntArea(connectLocal, businessResult, plotIds.ToList());

                    OADPhytoDalService.Delete(plotIds, connectLocal, businessResult);

                    InputFertilizerDeliveryNoteService.DeleteFertilizerDeliveryNoteSpreadings(plotIds, connectLocal, businessResult);

                    DeleteSpecificationPlot(plotIds, connectLocal, businessResult);

                    DeletePlotPER(plotIds, connectLocal, businessResult);

                    DeleteIntraPlotDataSources(plotIds, connectLocal, businessResult);

                    DeletePlantedGrapes(plotIds, connectLocal, businessResult);

                    DeletePlotFertiMethods(plotIds, connectLocal, businessResult);
                    // Skipped like the others when an earlier step failed; the cloud part inside
                    // depends on the organism mobility mode.
                    DeletePlotMileos(plotIds, connectLocal, businessResult);


                    CuadernoPlotDal.Delete(plotIds, connectLocal, businessResult);

                    DeletePlotDescriptions(plotIds, connectLocal, businessResult);

                    DeleteTracabilityClose(plotIds, connectLocal, businessResult);

                    // Supprimer les OrderPlots associées aux parcelles supprimées
                    WanakaOrderDalService.DeleteOrderPlotsFromPlotIds(plotIds, null, connectLocal, businessResult);

                    // Plot crop-cycle rows are removed here, after the order plots and before
                    // tracability validation and the final PV.Plot delete.
                    DeleteCropCyle(plotIds, connectLocal, businessResult);

                    DeleteTracabilityValidation(plotIds, connectLocal, businessResult);

                    DeletePlotPtAnalyzes(plotIds, connectLocal, businessResult);

                    DeletePlotSource(plotIds, connectLocal, businessResult);

                    // in plotFilter.FilterInfoLevels == FilterInfoLevels.OnlyId, the plot is not actually deleted
                    List<Guid> mapObjectIdsToDelete = null;
                    // Map object ids are read before the PV.Plot DELETE and used after it; in
                    // OnlyId mode the list stays null and no lookup is made.
                    if (plotFilter.FilterInfoLevels != FilterInfoLevels.OnlyId)
                    {
                        mapObjectIdsToDelete = GetMapObjectsIds(plotIds.ToList(), connectLocal, businessResult).Select(item => item.MapObjectId).ToList();
                    }

                    // The table-valued parameter holds the ids, and the DomainId condition limits
                    // the delete to rows of the current domain.
                    string sqlDeletePlot = @"   DELETE FROM PV.Plot 
                                        WHERE PV.Plot.Id IN (SELECT Id FROM @plotIds) 
                                        AND DomainId = @DomainId;";

                    using (SqlCommand delPlotcommand = connectLocal.CreateSqlCommand(sqlDeletePlot))
                    {
                        delPlotcommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        delPlotcommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds));
                        // The sync context for SyncConcept is attached to this command before it
                        // runs; the helper deletes above do not do this.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, delPlotcommand);

                        delPlotcommand.ExecuteNonQuery();
                    }

                    // in plotFilter.FilterInfoLevels == FilterInfoLevels.OnlyId, the plot is not actually deleted
                    if (plotFilter.FilterInfoLevels != FilterInfoLevels.OnlyId)
                    {
                        // mapObjectIdsToDelete is non-null here because the same OnlyId test
                        // filled it above.
                        MapObjectDalService mapObjectDal = new MapObjectDalService();
                        mapObjectDal.DeleteMapObjects(mapObjectIdsToDelete, connectLocal, businessResult, MapObjectTables.Plot);
                    }


                    //This method must not be call before plot deletion because there is a foreign key constraint on SupportTemplateId
                    //and the deletion fail with a constraint exception
                    EconomicDalService.DeleteEconomicItemValueFromSupport(supportIds, connectLocal, businessResult);

                    // Supports are deleted only after their economic item values (previous line)
                    // and after the plot rows that reference them.
                    DeleteSupports(supportIds, connectLocal, businessResult);

                    // supprime dans la table de gestion des associations d'identifiants
                    IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, plotIds.ToList(), Common.Concept.Plot, connectLocal, businessResult);

                    //on statue sur les valeurs à modifier suite aux anomalies détectées doit être fait après la suppression pour être pris en compte
                    PlotChanges plotChanges = new PlotChanges();
                    // Applies the crop-cycle information gathered before the deletions; plots it
                    // changes are collected in plotChanges.
                    CropCycleStartDateComputer.Execute(cropCycleInfos, plotChanges, connectLocal, businessResult);

                    // Only the plots touched by the recomputation get a new last-modification
                    // date.
                    UpdateLastModificationUTCDate(plotChanges.Select(item => item.Id), connectLocal, businessResult);

                    // A violation from the final steps returns without Complete, rolling back the
                    // whole deletion including the PV.Plot rows.
                    if (businessResult.HasViolations())
                    {
                        return;
                    }
                }
                catch (SqlException sqlEx)
                {
                    // An SqlException from any step not caught by a helper is turned into
                    // businessResult content here instead of being rethrown; Complete below runs
                    // only if HasViolations is false afterwards.
                    SqlDataExceptionHandlerPlot exHandler = new SqlDataExceptionHandlerPlot();
                    exHandler.Analyze(sqlEx, businessResult);
                }
                finally
                {
                    // Runs on every exit path, including the early returns, so the local
                    // connection is always handed back.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                if (!businessResult.HasViolations())
                {
                    // Complete is reached only when no violation was recorded; any other exit
                    // disposes the scope uncompleted.
                    transactionScope.Complete();
                }
            }
        }

        /// <summary>
        /// Removes the plots from intra-plot data sources, passing Guid.Empty as the second
        /// argument; raster cleanup runs only when that call reports changed lines.
        /// </summary>
        private static void DeleteIntraPlotDataSources(HashSet<Guid> plotIds, ConnectBase connectLocal, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
                return;

            var hadlineChanged = IntraPlotDalService.DeletePlotsFromIntraPlotDataSource(plotIds, Guid.Empty, businessResult, connectLocal);
            if (!hadlineChanged)
                return;
            // Rasters are cleaned only after a source actually lost plot references, so a deletion
            // with no intra-plot data makes no raster query.
            IntraPlotRasterDalService.DeleteUnusedRasterWithTiles(connectLocal, businessResult);
        }

        /// <summary>
        /// Clears PreviousPlotId on any plot in the domain that points at one of the plots being
        /// deleted, so no remaining row keeps a reference to a removed one.
        /// </summary>
        private static void UpdatePreviousPlotOnDelete(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            string sqlDeleteFertiPlot =
            @"UPDATE PV.Plot SET 
                                PreviousPlotId = NULL 
                            WHERE PreviousPlotId IN (SELECT Id FROM @plotIds)
                            AND DomainId = @DomainId;";

            // SQL errors are caught here and written to businessResult rather than reaching
            // DeletePlots' catch; the recorded violation then stops the later helper steps.
            try
            {
                using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlDeleteFertiPlot))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds));

                    sqlCommand.ExecuteNonQuery();
                }
            }
            catch (SqlException sqlEx)
            {
                SqlDataExceptionHandlerPlot exHandler = new SqlDataExceptionHandlerPlot();
                exHandler.Analyze(sqlEx, businessResult);
            }
        }

        /// <summary>
        /// Retourne la liste des identifiants de supports lies aux parcelles
        /// </summary>
        /// <param name="plotIds">The Ids of the plots.</param>
        /// <param name="connect">The sql connection.</param>
        /// <param name="businessResult">The result of this request.</param>
        /// <param name="harvestYearsByFarm">Key : FarmId, Value : HarvestYearId</param>
        /// <returns>A list with the supports' Ids.</returns>
        public static HashSet<Guid> GetSupportIdsByPlotIds(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult, out Dictionary<Guid, List<Guid>> harvestYearsByFarm)
        {
            // A null result is replaced so the error handler below always has an object to write
            // into.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Returns one row per plot found in the current domain; ids with no matching plot
            // simply add nothing.
            string sqlGetIds =
                @"SELECT 
                                PV.Plot.SupportId, 
                                PV.Plot.HarvestYearId, 
                                PV.PLot.FarmId 
                            FROM PV.Plot
                            WHERE PV.Plot.Id IN (SELECT Id FROM @plotIds) 
                            AND DomainId = @DomainId;";

            HashSet<Guid> supportIds;

            // The out dictionary is assigned before the query, so it is never null, even when the
            // method returns null.
            harvestYearsByFarm = new Dictionary<Guid, List<Guid>>();

            ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
            try
            {
                using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(sqlGetIds))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds));

                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        // A HashSet means plots sharing a support give that support id once.
                        supportIds = new HashSet<Guid>();

                        while (reader.Read())
                        {
                            supportIds.Add(reader.GetGuidFromDataReader("SupportId"));

                            Guid harvestYearId;
                            Guid farmId = reader.GetGuidFromDataReader("FarmId");
                            harvestYearId = reader.GetGuidFromDataReader("HarvestYearId");

                            // Example: rows (farm F, year Y1), (F, Y1), (F, Y2) give { F: [Y1, Y2]
                            // }; a year is added to a farm's list only if it is not already there.
                            if (!harvestYearsByFarm.ContainsKey(farmId))
                            {
                                harvestYearsByFarm.Add(farmId, new List<Guid> { harvestYearId });
                            }
                            else if (!harvestYearsByFarm[farmId].Contains(harvestYearId))
                            {
                                harvestYearsByFarm[farmId].Add(harvestYearId);
                            }
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                SqlDataExceptionHandlerPlot exHandler = new SqlDataExceptionHandlerPlot();
                exHandler.Analyze(sqlEx, businessResult);
                // On failure the method returns null instead of a set, and the dictionary may be
                // partly filled; DeletePlots checks HasViolations before using the result.
                return null;
            }
            finally
            {
                // Runs on both the success and the failure path, releasing the local connection
                // obtained above.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return supportIds;
        }

        private static void DeletePlantedGrapes(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            if (!br.IsSuccess)
                return;

            // The service gets the connection cast to Connect and the shared result, and its
            // Delete is driven by a filter holding only the plot ids.
            PlantedGrapeDalService obj = new PlantedGrapeDalService();
            obj.Connect = connect as Connect;
            obj.Br = br;
            PlantedGrapeFilter filter = new PlantedGrapeFilter();
            filter.PlotIds = plotIds;
            obj.Delete(filter);
        }

        private static void DeleteExcludedArea(ConnectBase connect, BusinessResult br, HashSet<Guid> plotIds)
        {
            if (!br.IsSuccess)
                return;

            // The connection and shared result are set as properties before Delete, so failures
            // land in the caller's result.
            var dalService = new ExcludedAreaDalService();
            dalService.Connect = connect;
            dalService.Br = br;

            var filter = new ExcludedAreaFilter();
            filter.PlotIds = plotIds;
            dalService.Delete(filter);

        }

        private static void DeleteExcludedZntArea(ConnectBase connect, BusinessResult br, List<Guid> plotIds)
        {
            if (!br.IsSuccess)
                return;

            // Same pattern as the excluded-area helper, but this filter needs the ids as a List.
            var dalService = new ExcludedZntAreaDalService
            {
                Connect = connect,
                Br = br
            };

            var filter = new ExcludedZntAreaFilter();
            filter.PlotIds = plotIds;
            dalService.Delete(filter);

        }

        /// <summary>
        /// Reads the FertiPlot ids linked to the plots, then passes them to FertiDalService with
        /// the caller's FilterInfoLevels; SQL errors are not caught here and reach the caller's
        /// catch.
        /// </summary>
        private static void DeleteFertiPlots(PlotFilter plotFilter, HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            string sqlText =
                   @"   
SELECT PV.FertiPlot.Id AS FertiPlotId
FROM PV.FertiPlot
WHERE PV.FertiPlot.DomainId = @DomainId
AND PV.FertiPlot.PlotId IN (SELECT Id FROM @PlotIds);";

            List<Guid> fertiPlotIds = new List<Guid>();
            using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlText))
            {
                sqlCommand.Parameters.Clear();

                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        fertiPlotIds.Add(sqlReader.GetGuidFromDataReader("FertiPlotId"));
                    }
                }
            }

            // When no FertiPlot row matches, the delegate call is skipped.
            if (fertiPlotIds.Count == 0)
            {
                return;
            }

            FertiPlotFilter fertiPlotFilter = new FertiPlotFilter();
            fertiPlotFilter.FilterInfoLevels = plotFilter.FilterInfoLevels;
            // The connection is passed cast to Connect, as in DeletePlantedGrapes.
            FertiDalService.DeleteFertiPlots(fertiPlotIds, fertiPlotFilter, connect as Connect, businessResult);
        }

        private static void DeleteFreeGuidance(PlotFilter plotFilter, HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            // récupération des Ids des lignes de GuidanceEvent lié aux plot supprimées.
            var guidanceIds = GetPlotFreeGuidanceIds(plotIds, connect);

            // Both a null and an empty id list end the method, so DeleteGuidances is only called
            // with ids.
            if (guidanceIds.IsNullOrEmpty())
            {
                return;
            }

            GuidanceFilter guidanceFilter = new GuidanceFilter();
            guidanceFilter.FilterInfoLevels = plotFilter.FilterInfoLevels;
            guidanceFilter.SyncFilter = plotFilter.SyncFilter;
            // The guidance service returns its own result, which is merged into the shared one so
            // its violations stop later steps.
            businessResult.Merge(new GuidanceDalService().DeleteGuidances(guidanceFilter, guidanceIds, connect));
        }

        private static void DeleteSpecificationPlot(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!businessResult.IsSuccess)
                return;

            if (plotIds.Count == 0)
                return;

            // The session writes SQL errors into businessResult through
            // SqlDataExceptionHandlerPlot; Complete is called only while the result is still
            // successful.
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                string sql =
                                    @"     DELETE FROM PV.Specification_Plot
                                                        WHERE PlotId IN (SELECT Id FROM @plotIds)
                                                        AND DomainId = @DomainId; ";

                using (Lanlavik.Data.SqlClient.DataAccessCommand comm = session.CreateSqlCommand(sql))
                {
                    // DomainId is set from the current domain so rows of other domains are left
                    // untouched.
                    comm.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    comm.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        private static void DeletePlotPER(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            if (!businessResult.IsSuccess)
                return;

            if (plotIds.Count == 0)
                return;

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // The filter is on the PlotPERId column, matched against the plot ids passed in.
                string sql =
                                    @"     DELETE FROM PV.PlotPER
                                                        WHERE PlotPERId IN (SELECT Id FROM @plotIds)
                                                        AND DomainId = @DomainId; ";

                using (Lanlavik.Data.SqlClient.DataAccessCommand comm = session.CreateSqlCommand(sql))
                {
                    comm.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    comm.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Supprime les informations MILEOS des parcelles.
        /// </summary>
        /// <param name="plotIds">The plot ids.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        public static void DeletePlotMileos(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            // Each stage below stops at the first failure, so a failed cloud deletion keeps the
            // local MILEOS rows.
            if (!businessResult.IsSuccess)
                return;

            if (plotIds.Count == 0)
                return;

            // The cloud deletion runs only when the current organism mobility mode is not Terrain;
            // in Terrain mode only the local tables are cleared.
            if (ServiceContextPV.CurrentOrganismMobilityMode != OrganismMobilityMode.Terrain)
            {
                // Suppression du cahier matière du Cloud MILéOS
                businessResult.Merge(new MileosManagerService().DeletePlots(plotIds, connect));
                if (!businessResult.IsSuccess)
                    return;
            }

            // Suppression des résultats de suivi des sols.
            businessResult.Merge(DeletePlotMileosResult(plotIds, connect));
            if (!businessResult.IsSuccess)
                return;

            // Suppression des corrections de pluie.
            businessResult.Merge(DeletePlotMileosRainCorrection(plotIds, connect));
            if (!businessResult.IsSuccess)
                return;

            // Suppression des associations de préconisation et de restitution.
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // PV.PlotMileos is cleared last, after its result and rain-correction rows.
                string sql =
                                    @"
DELETE FROM PV.PlotMileos
WHERE PlotId IN (SELECT Id FROM @plotIds) AND DomainId = @DomainId; ";

                using (Lanlavik.Data.SqlClient.DataAccessCommand comm = session.CreateSqlCommand(sql))
                {
                    comm.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    comm.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes the plot mileos result.
        /// </summary>
        /// <param name="plotIds">The plot ids.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>BusinessResult.</returns>
        private static BusinessResult DeletePlotMileosResult(HashSet<Guid> plotIds, ConnectBase connect)
        {
            // Works on a fresh result rather than the caller's, so a prior failure does not stop
            // it; DeletePlotMileos merges the returned result.
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            var result = new BusinessResult();

            if (plotIds.Count == 0)
                return result;

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, result))
            {
                string sql =
                        @"
DELETE FROM PV.PlotMileosResult
WHERE PlotId IN (SELECT Id FROM @plotIds) AND DomainId = @DomainId; ";
                using (Lanlavik.Data.SqlClient.DataAccessCommand comm = session.CreateSqlCommand(sql))
                {
                    comm.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    comm.ExecuteNonQuery();
                }
                // Complete is called only when the delete left the local result successful.
                if (result.IsSuccess)
                    session.Complete();
            }
            return result;
        }

        /// <summary>
        /// Deletes the plot mileos rain correction.
        /// </summary>
        /// <param name="plotIds">The plot ids.</param>
        /// <param name="connect">The connect.</param>
        /// <returns>BusinessResult.</returns>
        private static BusinessResult DeletePlotMileosRainCorrection(HashSet<Guid> plotIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");
            // Same pattern as the soil-result delete: a private result is returned for the caller
            // to merge.
            var result = new BusinessResult();

            if (plotIds.Count == 0)
                return result;

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, result))
            {
                string sql =
                        @"
DELETE FROM PV.PlotMileosRainCorrection
WHERE PlotId IN (SELECT Id FROM @plotIds) AND DomainId = @DomainId; ";

                using (Lanlavik.Data.SqlClient.DataAccessCommand comm = session.CreateSqlCommand(sql))
                {
                    comm.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    comm.ExecuteNonQuery();
                }
                if (result.IsSuccess)
                    session.Complete();
            }
            return result;
        }

        private static void DeletePlotDescriptions(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            if (!br.IsSuccess)
                return;

            if (plotIds.Count == 0)
                return;

            // Same session pattern as the other deletes: Complete only while the shared result is
            // successful.
            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                string sql =
                        @"
DELETE FROM PV.PlotDescription
WHERE PlotId IN (SELECT Id FROM @plotIds) AND DomainId = @DomainId; ";

                using (Lanlavik.Data.SqlClient.DataAccessCommand comm = session.CreateSqlCommand(sql))
                {
                    comm.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    comm.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    comm.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Deletes the plot tracabilityClose.
        /// </summary>
        private static void DeleteTracabilityClose(IReadOnlyCollection<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            if (!br.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            // Both tracability tables are cleared in one batch with a single set of parameters;
            // the helper receives the shared result.
            SqlQueryService.ExecuteNonQuery(
@"
DELETE FROM PV.PlotTracabilityClose
WHERE PlotId IN (SELECT Id FROM @Ids) AND DomainId = @DomainId;

DELETE FROM PV.PlotTracabilityCloseHistory
WHERE PlotId IN (SELECT Id FROM @Ids) AND DomainId = @DomainId;
",
                conn, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
        }

        /// <summary>
        /// Deletes the plot cropCyle.
        /// </summary>
        private static void DeleteCropCyle(IReadOnlyCollection<Guid> plotIds, ConnectBase conn, BusinessResult br)
        {
            if (!br.IsSuccess)
            {
                return;
            }

            if (plotIds.Count == 0)
            {
                return;
            }

            // One batch removes the crop-cycle rows of all the plots, limited to the current
            // domain.
            SqlQueryService.ExecuteNonQuery(
@"
DELETE FROM PV.PlotCropCycle
WHERE PlotId IN (SELECT Id FROM @Ids) AND DomainId = @DomainId;
",
                conn, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
        }
    }
}

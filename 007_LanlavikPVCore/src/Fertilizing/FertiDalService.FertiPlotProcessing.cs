/*
 * Writes fertilizing plots to the PV tables in separate stages. Each stage takes the plot
 * collection and a connection and returns a BusinessResult, into which SqlExceptions are analysed.
 * Crop and result rows are staged: a uniquely named temp table is created, each plot is inserted
 * into it, and the rows are then merged into the target in one step. Organic intake and
 * fertilizer-list rows are replaced: rows of the plots being updated are deleted first, then rows
 * are added for all plots. OAD descriptions are updated or inserted depending on whether their id
 * already exists, and duplicate plots can be traced or deleted.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiDalService
    {
        /// <summary>
        /// Emits the trace event only when at least two plots share a PlotId, and logs the number
        /// of duplicated PlotIds rather than the number of rows. For example, PlotIds A, A, A, B,
        /// B, C log "2". Farm, harvest year and domain are not compared here, unlike in
        /// DeleteDuplicateFertiPlots.
        /// </summary>
        private static void AddTraceToDuplicateFertiPlot(FertiPlotCollection fertiPlots, string traceEventName)
        {
            
            if (fertiPlots.Any())
            {
                // duplicateIds is a deferred LINQ query, so the Any and Count calls below each
                // enumerate and group the collection again.
                var duplicateIds = fertiPlots
                    .GroupBy(fp => fp.FertiPlotDescription.PlotId)
                    .Select(fp => new
                    {
                        PlotId = fp.Key,
                        Count = fp.Count()
                    })
                    .Where(fp => fp.Count > 1);

                if (duplicateIds.Any())
                {
                    TraceEventParameters parameters = new TraceEventParameters();
                    parameters.SetProperty("Nombre doublon parcelles fumure", duplicateIds.Count().ToString());
                    // The call stack is attached so the event shows which caller passed in the
                    // duplicated collection.
                    parameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
                    Trace.TrackEvent(traceEventName, parameters);
                }
            }
        }

        /// <summary>
        /// Suppression des parcelles dupliquées
        /// </summary>
        public static BusinessResult DeleteDuplicateFertiPlots(FertiPlotCollection fertiPlots, Connect connect)
        {
            BusinessResult result = new BusinessResult();
            // The session is given the same result object that DeleteFertiPlots fills below, and
            // it is completed only if that result still reports success at the end.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiPlot>(connect, result))
            {
                // Acts both as the set of rows to delete and as the skip list for the loop. As a
                // set, it keeps a stored row that several incoming plots match from being
                // collected twice.
                HashSet<Guid> removedIds = new HashSet<Guid>();
                // la recherche des parcelles à supprimer se fait dans la base
                // car c'est rapide, c'est unitaire, et en ne récupérant que les id de parcelle
                string query = $@"
SELECT PV.FertiPlot.Id
FROM PV.FertiPlot
WHERE PV.FertiPlot.DomainId = @DomainId
AND PV.FertiPlot.PlotId = @PlotId
AND PV.FertiPlot.FarmId = @FarmId
AND PV.FertiPlot.HarvestYearId = @HarvestYearId
AND PV.FertiPlot.Id <> @FertiPlotId";

                // One query per incoming plot; ids of every other row sharing its domain, plot,
                // farm and harvest year are collected; a plot already collected as a duplicate of
                // an earlier incoming plot is not queried, so the earlier plot is kept.
                foreach (FertiPlot fertiPlot in fertiPlots)
                {
                    // Worked case: incoming P1 and P2 share a key and are both stored. P1's query
                    // adds P2. P2 is then skipped, so P1 is kept. Without the skip, P2's query
                    // would add P1 and both rows would be deleted.
                    if (removedIds.Contains(fertiPlot.Id))
                    {
                        continue;
                    }

                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        // The domain comes from the current context, not from the plot, so only
                        // rows of the current domain can be found.
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@PlotId", fertiPlot.FertiPlotDescription.PlotId);
                        // Excluding the plot's own id stops each incoming plot from matching
                        // itself and being deleted.
                        cmd.SetParam("@FertiPlotId", fertiPlot.Id);
                        cmd.SetParam("@FarmId", fertiPlot.FertiPlotDescription.FarmId);
                        cmd.SetParam("@HarvestYearId", fertiPlot.FertiPlotDescription.HarvestYearId);
                        using (DataAccessReaderResult dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                removedIds.Add(DataReaderHelper.GetGuidValue(dr, "Id"));
                            }
                        }
                    }
                }

                // The delete runs on the session's own connection with the shared result, so a
                // failure there prevents Complete below. When nothing was found, no delete or
                // trace happens and the result stays a success.
                if (removedIds.Any())
                {
                    // The set is copied into a list for the call, and an empty filter is passed
                    // alongside the ids.
                    DeleteFertiPlots(new List<Guid>(removedIds), new FertiPlotFilter { }, (Connect)session.Connection, result);

                    TraceEventParameters parameters = new TraceEventParameters();
                    // Logs how many distinct rows were deleted, not how many incoming plots had
                    // duplicates.
                    parameters.SetProperty("NbParcellesfumureSupprimees", removedIds.Count.ToString());
                    parameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
                    Trace.TrackEvent("PV.FertiDalService.DeleteDuplicateFertiPlots", parameters);
                }

                if (result.IsSuccess)
                {
                    // Complete is reached only when neither the queries nor the delete recorded an
                    // error in result.
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts each plot's crop data into a temp table, then merges the table into the target
        /// in one call. fertiPlot tracks the plot being inserted, so an SqlException raised during
        /// insertion is analysed against that plot. Only SqlException is caught; any other
        /// exception reaches the caller.
        /// </summary>
        private static BusinessResult ProcessFertiPlotCrop(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            BusinessResult result = new BusinessResult();
            FertiPlot fertiPlot = null;
            try
            {
                // The "#" prefix makes this a SQL Server local temp table on this connection. The
                // "N" format gives 32 hex digits without hyphens, so repeated calls on one
                // connection never reuse a table name.
                string fertiPlotCropTempTableName = "#FPC_" + Guid.NewGuid().ToString("N");
                // The object returned by the create call is disposed when the block ends,
                // including when an exception leaves the loop or the merge.
                using (var sqlTransaction = CreateFertiPlotCropTempTable(connectLocal, fertiPlotCropTempTableName))
                {
                    foreach (FertiPlot item in fertiPlots)
                    {
                        fertiPlot = item;
                        InsertInFertiPlotCropTempTable(connectLocal, fertiPlotCropTempTableName, item);
                    }

                    // Pour le traitement mono parcelle
                    fertiPlot = fertiPlots.Count == 1 ? fertiPlots[0] : null;

                    // The merge covers every staged row. An error here is tied to a plot only when
                    // the collection holds exactly one: with two plots, fertiPlot was reset to
                    // null and the generic Analyze overload is used.
                    MergeFertiPlotCrop(connectLocal, fertiPlotCropTempTableName);
                }
            }
            catch (SqlException ex)
            {
                // A null fertiPlot means the failure cannot be pinned to one plot: it happened
                // before any insert, or in the merge of several plots.
                if (fertiPlot != null)
                {
                    new SqlDataExceptionHandlerFertiPlot().Analyze(ex, fertiPlot, result);
                }
                else
                {
                    new SqlDataExceptionHandlerFertiPlot().Analyze(ex, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same temp-table, insert and merge pattern as ProcessFertiPlotCrop, with a
        /// "#FPR_" table. The ferti methods of all plots are saved first, inside the same using
        /// block.
        /// </summary>
        private static BusinessResult ProcessFertiPlotResult(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            BusinessResult result = new BusinessResult();
            FertiPlot fertiPlot = null;
            try
            {
                string fertiPlotResultTempTableName = "#FPR_" + Guid.NewGuid().ToString("N");
                using (var sqlTransaction = CreateFertiPlotResultTempTable(connectLocal, fertiPlotResultTempTableName))
                {
                    // fertiPlot is still null here, so an SqlException thrown while saving methods
                    // is analysed without a plot.
                    SaveFertiMethod(fertiPlots, connectLocal);

                    foreach (FertiPlot item in fertiPlots)
                    {
                        fertiPlot = item;
                        InsertInFertiPlotResultTempTable(connectLocal, fertiPlotResultTempTableName, item);
                    }

                    // Pour le traitement mono parcelle
                    fertiPlot = fertiPlots.Count == 1 ? fertiPlots[0] : null;

                    MergeFertiPlotResult(connectLocal, fertiPlotResultTempTableName);
                }
            }
            catch (SqlException ex)
            {
                if (fertiPlot != null)
                {
                    new SqlDataExceptionHandlerFertiPlot().Analyze(ex, fertiPlot, result);
                }
                else
                {
                    new SqlDataExceptionHandlerFertiPlot().Analyze(ex, result);
                }
            }

            return result;
        }

        /// <summary>
        /// No exception handling is done here. Errors are read back from the DAL service's
        /// BusinessResult after Merge, and the service shares the caller's connection.
        /// </summary>
        private static BusinessResult ProcessFertiPlotDescription(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            FertiPlotDescriptionDalService dalService = new FertiPlotDescriptionDalService { Connect = connectLocal };
            dalService.Merge(fertiPlots);
            return dalService.BusinessResult;
        }

        /// <summary>
        /// Saves the user's biomass input history for the user id taken from the service context.
        /// When that id is missing or is not a GUID, nothing is saved and an empty, successful
        /// result is returned.
        /// </summary>
        private static BusinessResult ProcessFertiPlotLog(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            if (string.IsNullOrEmpty(ServiceContext.Current.UserId))
            {
                return new BusinessResult(); // ici on ne remonte pas d'erreur, car il est possible que je soit en train de sync, donc je ne veux pas alerter l'utilisateur que il n'ya pas d'enregistrement dans C5_20000088
            }

            // For example, a user id of "admin" fails TryParse and nothing is saved.
            if (!Guid.TryParse(ServiceContext.Current.UserId, out Guid userId))
            {
                return new BusinessResult(); // ici on ne remonte pas d'erreur, car il est possible que je soit en train de sync, donc je ne veux pas alerter l'utilisateur que il n'ya pas d'enregistrement dans C5_20000088
            }

            FertiPlotLogDalService dalService = new FertiPlotLogDalService { Connect = connectLocal };
            return dalService.SaveUserInputBiomassHistory(userId, fertiPlots);
        }

        /// <summary>
        /// Deletes the existing intake rows of the updated plots, then adds intake for every plot.
        /// This order is required: deleting after adding would wipe the new rows of updated plots.
        /// </summary>
        private static BusinessResult ProcessPreviousOrganicIntake(FertiPlotCollection fertiPlots, FertiPlotCollection updatingFertiPlots, Connect connectLocal)
        {
            BusinessResult result = new BusinessResult();
            FertiPlot fertiPlot = null;
            try
            {
                if (updatingFertiPlots.Any())
                {
                    // Reset so that a failure in the bulk delete is analysed generically rather
                    // than against a plot.
                    fertiPlot = null;
                    DeletePreviousIntake(updatingFertiPlots, connectLocal);
                }

                foreach (var item in fertiPlots)
                {
                    fertiPlot = item;
                    // An SqlException here is analysed against this plot, because fertiPlot was
                    // just set to it.
                    AddPreviousOrganicIntake(fertiPlot, connectLocal);
                }
            }
            catch (SqlException ex)
            {
                if (fertiPlot != null)
                {
                    new SqlDataExceptionHandlerFertiPlot().Analyze(ex, fertiPlot, result);
                }
                else
                {
                    new SqlDataExceptionHandlerFertiPlot().Analyze(ex, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces list data in the same delete-then-add order as ProcessPreviousOrganicIntake. No
        /// plot is tracked, so any SqlException is analysed without one.
        /// </summary>
        private static BusinessResult ProcessFertiListData(FertiPlotCollection fertiPlots, FertiPlotCollection updatingFertiPlots, Connect connectLocal)
        {
            BusinessResult result = new BusinessResult();
            try
            {
                // Skipping the delete when no plot is being updated saves a round trip; the add
                // below still runs for all plots.
                if (updatingFertiPlots.Any())
                {
                    DeleteFertiPlotsList(updatingFertiPlots, connectLocal);
                }

                AddFertiPlotFertiListData(fertiPlots, connectLocal);
            }
            catch (SqlException ex)
            {

                new SqlDataExceptionHandlerFertiPlot().Analyze(ex, result);
            }
            return result;
        }

        /// <summary>
        /// Deletes all list-data rows of the given plots in one statement. The ids are sent as a
        /// table-valued parameter, so the SQL text stays the same whatever the number of plots. The
        /// domain parameter limits the delete to the current domain.
        /// </summary>
        private static void DeleteFertiPlotsList(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            var query = @"  DELETE PV.FertiPlot_FertiListData
                                                    FROM PV.FertiPlot_FertiListData
                                                    WHERE PV.FertiPlot_FertiListData.DomainId = @DomainId
                                                    AND PV.FertiPlot_FertiListData.FertiPlotId IN (Select Id FROM @FertiPlotIds);";

            using (var cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", fertiPlots.Select(item => item.Id).ToList()));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same single-statement delete as DeleteFertiPlotsList, applied to PV.FertiPlot_Fertilizer
        /// rows.
        /// </summary>
        private static void DeletePreviousIntake(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            var query = @" DELETE PV.FertiPlot_Fertilizer
                                                        FROM PV.FertiPlot_Fertilizer
                                                        WHERE PV.FertiPlot_Fertilizer.DomainId = @DomainId
                                                        AND PV.FertiPlot_Fertilizer.FertiPlotId IN (Select Id FROM @FertiPlotIds);";

            using (var cmd = connectLocal.CreateSqlCommand(query))
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", fertiPlots.Select(item => item.Id).ToList()));
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Upserts each plot's OAD description into PV.FertiPlotOAD, one statement per plot. After
        /// a success, currentFertiPlot holds the last plot written. If a statement throws, it names
        /// the plot being written, so the caller can attribute the error.
        /// </summary>
        private static void AddOrUpdateAllOADDescription(IEnumerable<FertiPlot> fertiPlots, Connect connectLocal, out FertiPlot currentFertiPlot)
        {
            // An out parameter must be assigned before the method can leave, including when
            // GetExistingIds throws or the sequence is empty.
            currentFertiPlot = null;

            BusinessResult result = new BusinessResult();
            // Existing ids are looked up once for the whole batch, so the loop does not need a
            // query per plot to choose between insert and update.
            var ids = new CommonRuleService().GetExistingIds(fertiPlots.Select(item => item.OADDescription.Id).ToList(), "PV.FertiPlotOAD", "Id", connectLocal, result);

            var updateQuery = @"UPDATE PV.FertiPlotOAD
                                                    SET PV.FertiPlotOAD.OADFertilizingId = @OADFertilizingId
                                                    , PV.FertiPlotOAD.VarietyOutletId = @VarietyOutletId
                                                    , PV.FertiPlotOAD.FarmstarVarietyId = @FarmstarVarietyId
                                                    , PV.FertiPlotOAD.Code = @Code
                                                    , PV.FertiPlotOAD.SpaceBetweenRanks = @SpaceBetweenRanks
                                                    , PV.FertiPlotOAD.FarmstarCropAssociatedId = @OADFarmstarCropAssociatedId
                                                    , PV.FertiPlotOAD.FarmstarRecoveryEstimateId = @OADFarmstarRecoveryEstimateId
                                                    , PV.FertiPlotOAD.FertilizingWidth = @FertilizingWidth
                                                    , PV.FertiPlotOAD.Plowing = @Plowing
                                                    , PV.FertiPlotOAD.SowingDensity = @SowingDensity
                                                    , PV.FertiPlotOAD.ModulationFile = @ModulationFile
                                                    , PV.FertiPlotOAD.AbelioOption = @AbelioOption
                                                    , PV.FertiPlotOAD.OrganicInputFrequencyNResult = @OrganicInputFrequencyNResult
                                                    , PV.FertiPlotOAD.OADCommandKindId = @OADCommandKindId 
                                                    , PV.FertiPlotOAD.IsFarmstarEco = @IsFarmstarEco
                                                    WHERE PV.FertiPlotOAD.Id = @Id
                                                    AND PV.FertiPlotOAD.DomainId = @DomainId;";
            var insertQuery = @"   INSERT INTO PV.FertiPlotOAD
                                                    (PV.FertiPlotOAD.Id
                                                    , PV.FertiPlotOAD.OADFertilizingId
                                                    , PV.FertiPlotOAD.DomainId
                                                    , PV.FertiPlotOAD.VarietyOutletId
                                                    , PV.FertiPlotOAD.FarmstarVarietyId
                                                    , PV.FertiPlotOAD.Code
                                                    , PV.FertiPlotOAD.SpaceBetweenRanks
                                                    , PV.FertiPlotOAD.FertilizingWidth
                                                    , PV.FertiPlotOAD.Plowing
                                                    , PV.FertiPlotOAD.SowingDensity
                                                    , PV.FertiPlotOAD.ModulationFile
                                                    , PV.FertiPlotOAD.AbelioOption
                                                    , PV.FertiPlotOAD.OrganicInputFrequencyNResult
                                                    , PV.FertiPlotOAD.OADCommandKindId
                                                    , PV.FertiPlotOAD.IsFarmstarEco
                                                    , PV.FertiPlotOAD.FarmstarCropAssociatedId
                                                    , PV.FertiPlotOAD.FarmstarRecoveryEstimateId
                                                    )
                                                    VALUES
                                                    (@Id
                                                    , @OADFertilizingId
                                                    , @DomainId
                                                    , @VarietyOutletId
                                                    , @FarmstarVarietyId
                                                    , @Code
                                                    , @SpaceBetweenRanks
                                                    , @FertilizingWidth
                                                    , @Plowing
                                                    , @SowingDensity
                                                    , @ModulationFile
                                                    , @AbelioOption
                                                    , @OrganicInputFrequencyNResult
                                                    , @OADCommandKindId 
                                                    , @IsFarmstarEco
                                                    , @OADFarmstarCropAssociatedId
                                                    , @OADFarmstarRecoveryEstimateId
                                                    );";
            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                currentFertiPlot = fertiPlot;
                // A plot whose OAD id was found gets the UPDATE, keyed on Id and DomainId; any
                // other plot gets the INSERT with a new row.
                var query = ids.Contains(fertiPlot.OADDescription.Id) ? updateQuery : insertQuery;
                using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                {
                    // Both statements use the same parameter names, so one setter fills either of
                    // them.
                    SetOADDescriptionParameters(fertiPlot, cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds the ferti-method DAL service on the caller's connection. It is called from
        /// ProcessFertiPlotResult before the result rows are staged.
        /// </summary>
        private static void SaveFertiMethod(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            FertiMethodDalService fertiMethodDalService = new FertiMethodDalService(connectLocal);
            fertiMethodDalService.SaveFertiMethods(fertiPlots);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using System.Data;
using Lanlavik.Diagnostics.Tracing;
using DataAccessSessionFertiPlot = Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Engine.Fertilizing.SqlDataExceptionHandlerFertiPlot>;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiDalService
    {
        #region DelFertiPlot

        /// <summary>
        /// Suppression des parcelles de fertilisation, ainsi que les fils de ces fertiplots (FertiPlot_FertiMethod, FertiPlot_Fertilizer, FertiPlotCrop)
        /// Les actions liées aux fertiplots sont supprimées.
        /// </summary>
        /// <param name="fertiPlotIds">List des ids de fertiplot à supprimer</param>
        /// <param name="fertiPlotFilter">filtre, propage le SyncFilter et le FilterInfoLevel à la suppression des actions</param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public static void DeleteFertiPlots(List<Guid> fertiPlotIds, FertiPlotFilter fertiPlotFilter, Connect connect, BusinessResult businessResult)
        {
            #region Paramètre en entrée
            ParameterHelper.CheckNullParameter(fertiPlotIds, "fertiPlotIds");
            ParameterHelper.CheckNullParameter(fertiPlotFilter, "fertiPlotFilter");
            // The sync parameter check is told whether the filter carries the SyncFilter level;
            // this flag is what the check receives.
            SyncSqlQueryService.CheckSyncNullParameter(fertiPlotFilter.FilterInfoLevels == FilterInfoLevels.SyncFilter);
            // A null result is replaced by a local one, so the caller never sees the violations
            // raised during the deletion.
            if (businessResult == null) { businessResult = new BusinessResult(); }
            #endregion

            // An empty list returns before any transaction is opened, so the action-warning check
            // at the end never runs for it.
            if (!fertiPlotIds.Any())
            {
                return;
            }
            // Declared outside the transaction scope so the action-warning check after the scope
            // can still use it. It stays empty if the SqlException fires before the support ids
            // are read, and partly built if a duplicate key stops the read midway.
            Dictionary<Guid, Guid> plotSupportIds = [];
            // Every delete below belongs to this one scope. Any early return on a warning leaves
            // without Complete, so the action deletions and link deletions already done roll back
            // together.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    //Récupération de la liste des FertiPlotOADId
                    List<Guid> fertiPlotOADIds = GetFertiPlotOADIds(connectLocal, fertiPlotIds);

                    //récupération des SupportId
                    plotSupportIds = GetPlotSupportIds(connectLocal, fertiPlotIds);

                    //Lock des fertiplots
                    LockFertiPlotRows(connectLocal, fertiPlotIds, fertiPlotOADIds, businessResult);

                    //Suppression des actions non terminées liées au FertiPlot
                    DeleteActions(plotSupportIds.Values.ToList(), fertiPlotFilter, connectLocal, businessResult);

                    //S'il y a des avertissements sur les actions supprimées, on arrête le processus et retourne les avertissements 
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    //Suppression du FertiListData
                    DeleteFertiPlotLinks(fertiPlotIds, "PV.FertiPlot_FertiListData", connectLocal, businessResult);

                    //S'il y a des avertissements sur les FertiListData supprimés, on arrête le processus et retourne les avertissements ( enfaite c'est pas obligé de renvoyer des avertissement à partir du moment où les actions sont bien supprimées à chaque fois)
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    //Suppression du fertiPlotResult
                    DeleteFertiPlotLinks(fertiPlotIds, "PV.FertiPlotResult", connectLocal, businessResult);

                    //S'il y a des avertissements sur les FertiPlotResults supprimés, on arrête le processus et retourne les avertissements 
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    //Suppression du fertiPlotCrop
                    DeleteFertiPlotLinks(fertiPlotIds, "PV.FertiPlotCrop", connectLocal, businessResult);

                    //S'il y a des avertissements sur les FertiPlotCrop supprimés, on arrête le processus et retourne les avertissements 
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    //Suppression du fertiPlot_Fertilizer
                    DeleteFertiPlotLinks(fertiPlotIds, "PV.FertiPlot_Fertilizer", connectLocal, businessResult);

                    //S'il y a des avertissements sur les FertiPlot_Fertilizer supprimés, on arrête le processus et retourne les avertissements 
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    //Suppression du FertiPlot_FertiMethod
                    DeleteFertiPlotLinks(fertiPlotIds, "PV.FertiPlot_FertiMethod", connectLocal, businessResult);

                    //S'il y a des avertissements sur les FertiPlot_FertiMethod supprimés, on arrête le processus et retourne les avertissements 
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    //Suppression du FertiPlotDescription
                    DeleteFertiPlotLinks(fertiPlotIds, "PV.FertiPlotDescription", connectLocal, businessResult);

                    //S'il y a des avertissements sur les FertiPlotDescription supprimés, on arrête le processus et retourne les avertissements 
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    //Suppression du FertiPlotDescriptionPrevious
                    DeleteFertiPlotLinks(fertiPlotIds, "PV.FertiPlotPreviousInputDescription", connectLocal, businessResult);

                    //S'il y a des avertissements sur les FertiPlotDescriptionPrevious supprimés, on arrête le processus et retourne les avertissements 
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    //Suppression du FertiPlotRemains
                    DeleteFertiPlotLinks(fertiPlotIds, "PV.FertiPlotRemains", connectLocal, businessResult);

                    //S'il y a des avertissements sur les FertiPlotRemains supprimés, on arrête le processus et retourne les avertissements 
                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }

                    // Runs only after all linked rows are gone. It is scoped to the current
                    // domain, so ids from another domain are silently left alone.
                    string deletefertiPlotCommand = @"
DELETE FROM PV.FertiPlot
WHERE PV.FertiPlot.Id IN (SELECT Id FROM @FertiPlotIds)
AND PV.FertiPlot.DomainId = @DomainId";
                    using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(deletefertiPlotCommand))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", fertiPlotIds));
                        // Attaches the sync context to this delete so that the removal is seen by
                        // synchronisation.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                        sqlCommand.ExecuteNonQuery();
                    }

                    // FertiPlotOAD rows go last because the deleted FertiPlot rows pointed at them
                    // through FertiPlotOADId.
                    DeleteFertiPlotOADs(fertiPlotOADIds, connectLocal, businessResult);

                    if (businessResult.HasViolations(BusinessViolationLevel.Warning) == true) { return; }
                    // Both a warning-free result and an overall success are required. Errors that
                    // are not warnings also leave the scope uncompleted, which rolls it back.
                    if (businessResult.IsSuccess) { transactionScope.Complete(); }
                }
                catch (SqlException sqlException)
                {
                    // The SqlException is turned into violations instead of being rethrown.
                    // Because Complete was never reached, the whole deletion rolls back.
                    SqlDataExceptionHandler<FertiPlot> sqlDataExceptionHandler = new SqlDataExceptionHandlerFertiPlot();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                }
                finally
                {
                    // Releases only a connection opened here. A connection supplied by the caller
                    // is left open.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
            //On met a jour l'indicateur d'avertissement de la sauvegarde des parcelles de fertilisation des actions 
            BusinessResult<Dictionary<Guid, bool>> warningActionPlots = ActionRuleService.CheckActionPlotsFerti(plotSupportIds, connect);
            businessResult.Merge(warningActionPlots);
        }

        /// <summary>
        /// Supprime les actions liées aux fertiplots et retourne l'ensemble des violations générés
        /// </summary>
        /// <param name="plotSupportIds">Liste des SupportId associés aux fertiplots</param>
        /// <param name="fertiPlotFilter">filtre, ne permet que de propager les SyncFilter et le FilterInfoLevel</param>
        /// <param name="connect"></param>
        /// <param name="businessResult">List des violations générées par la suppression des actions</param>
        private static void DeleteActions(List<Guid> plotSupportIds, FertiPlotFilter fertiPlotFilter, Connect connect, BusinessResult businessResult)
        {
            // With no plot support ids, no action is touched and the result is left unchanged.
            if (EnumerableHelper.IsNotNullOrEmpty(plotSupportIds))
            {
                // Only the sync filter and the info level come from the fertiplot filter.
                // IsCompleteDelete is always forced to true.
                ActionFilter actionFilter = new ActionFilter
                {
                    FilterInfoLevels = fertiPlotFilter.FilterInfoLevels,
                    SyncFilter = fertiPlotFilter.SyncFilter,
                    IsCompleteDelete = true
                };
                //Suppression des actions non terminées liés aux plots de supports
                BusinessResult actionDeletionResult = new ActionDalService().DeleteActionSupports(actionFilter, plotSupportIds, DeleteKinds.Classic, ActionStatuses.NotRealized, connect);
                // The violations from the action deletion are merged in, and the caller stops on
                // any warning among them.
                businessResult.Merge(actionDeletionResult);
            }
        }

        /// <summary>
        /// Supprime les liens d'une table donnée avec les fertiplots
        /// </summary>
        /// <param name="fertiPlotIds">List des ids de fertiplot</param>
        /// <param name="table">le nom de la table contenant les liens </param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        private static void DeleteFertiPlotLinks(List<Guid> fertiPlotIds, string table, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(fertiPlotIds, "fertiPlotIds");

            // An empty list returns before a session is opened, so no SQL is sent.
            if (fertiPlotIds.Count == 0) { return; }
            // A null result is replaced by a local one, so these violations stay invisible to the
            // caller.
            if (businessResult == null) { businessResult = new BusinessResult(); }
            using (DataAccessSession<SqlDataExceptionHandlerFertiPlot> fertiPlotMethodDataAccessSession = new DataAccessSession<SqlDataExceptionHandlerFertiPlot>(connect, businessResult))
            {
                // The table name is placed straight into the SQL text. It must be a fixed table
                // that has FertiPlotId and DomainId columns, and the current callers pass literals
                // only.
                string deletefertiPlotCommand = string.Format(@"
DELETE FROM {0}
WHERE {0}.FertiPlotId IN (SELECT Id FROM @FertiPlotIds)
AND {0}.DomainId = @DomainId", table);
                using (DataAccessCommand sqlCommand = fertiPlotMethodDataAccessSession.CreateSqlCommand(deletefertiPlotCommand))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", fertiPlotIds));
                    sqlCommand.ExecuteNonQuery();
                }
                // The session is completed only while the shared result is still a success. An
                // earlier failure therefore also stops this step from being committed.
                if (businessResult.IsSuccess) { fertiPlotMethodDataAccessSession.Complete(); }
            }
        }

        /// <summary>
        /// Supprime les fertiplotOAD de la base
        /// </summary>
        /// <param name="fertiPlotOADIds">List des ids des  fertiplotOAD</param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        private static void DeleteFertiPlotOADs(List<Guid> fertiPlotOADIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(fertiPlotOADIds, "fertiPlotOADIds");
            // With no OAD ids, for example when none of the fertiplots had an OAD, nothing is sent
            // to the database.
            if (fertiPlotOADIds.Count == 0) { return; }
            if (businessResult == null) { businessResult = new BusinessResult(); }

            using (DataAccessSession<SqlDataExceptionHandlerFertiPlot> session = new DataAccessSession<SqlDataExceptionHandlerFertiPlot>(connect, businessResult))
            {
                string deleteFertiPlotOAD = @"
DELETE FROM PV.FertiPlotOAD
WHERE PV.FertiPlotOAD.Id IN (SELECT Id FROM @FertiPlotOADIds)
AND PV.FertiPlotOAD.DomainId = @DomainId";
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(deleteFertiPlotOAD))
                {
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotOADIds", fertiPlotOADIds));
                    sqlCommand.ExecuteNonQuery();
                }

                // As with the link deletions, this is committed only while the shared result
                // reports success.
                if (businessResult.IsSuccess) { session.Complete(); }
            }
        }

        /// <summary>
        /// Récupère d'une List de FertiPlotIds, la List des FertiPlotOADIds
        /// </summary>
        /// <param name="connectLocal"></param>
        /// <param name="fertiPlotIds"></param>
        /// <returns></returns>
        private static List<Guid> GetFertiPlotOADIds(Connect connectLocal, List<Guid> fertiPlotIds)
        {
            List<Guid> fertiPlotOADIds = [];

            // The inner join drops fertiplots without an OAD. The result can therefore be shorter
            // than the input, and it comes back empty for none.
            string requeteFertiPlotOADIds = @"  SELECT PV.FertiPlotOAD.Id
                                                      FROM PV.FertiPlot
                                                      INNER JOIN PV.FertiPlotOAD
                                                      ON (PV.FertiPlot.FertiPlotOADId = PV.FertiPlotOAD.Id AND PV.FertiPlot.DomainId = PV.FertiPlotOAD.DomainId)
                                                      WHERE PV.FertiPlot.DomainId = @DomainId
                                                      AND PV.FertiPlot.Id IN (SELECT Id FROM @FertiPlotIds);";
            using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(requeteFertiPlotOADIds))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", fertiPlotIds));
                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        Guid fertiPlotOADId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                        fertiPlotOADIds.Add(fertiPlotOADId);
                    }
                }
            }
            return fertiPlotOADIds;
        }

        /// <summary>
        /// Récupère la list des supportId associés aux fertiPlotIds
        /// </summary>
        /// <param name="connectLocal"></param>
        /// <param name="fertiPlotIds"></param>
        /// <returns></returns>
        private static Dictionary<Guid, Guid> GetPlotSupportIds(Connect connectLocal, List<Guid> fertiPlotIds)
        {
            Dictionary<Guid, Guid> dicPlotSupportIds = [];

            string plotSupportsRequest = @" SELECT PV.FertiPlot.Id, PV.Plot.SupportId
                                FROM PV.Plot
                                    INNER JOIN PV.FertiPlot ON (PV.FertiPlot.PlotId = PV.Plot.Id AND PV.FertiPlot.DomainId = PV.Plot.DomainId)
                                WHERE PV.Plot.DomainId = @DomainId
                                    AND PV.FertiPlot.Id IN (SELECT Id FROM @FertiPlotIds) ;";
            using (SqlCommand command = connectLocal.CreateSqlCommand(plotSupportsRequest))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiPlotIds", fertiPlotIds));

                using (SqlDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        Guid fertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                        Guid plotSupportId = SqlQueryService.GetGuidFromDataReader(dataReader, "SupportId");
                        // Add throws ArgumentException if the query returns the same FertiPlot Id
                        // twice. Fertiplots with no matching Plot in the domain get no entry at
                        // all.
                        dicPlotSupportIds.Add(fertiPlotId, plotSupportId);
                    }
                }
            }

            return dicPlotSupportIds;
        }
        #endregion

        /// <summary>
        /// Récupère l'Id du couple cultural associé à une culture
        /// </summary>
        /// <param name="cropId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        internal Guid GetFertiCropId(Guid cropId, Connect connect, BusinessResult businessResult)
        {
            Connect connectLocal = null;
            // Stays Guid.Empty when the crop is missing from the domain or the query fails.
            // Callers have to treat Guid.Empty as "not found".
            Guid fertiCropId = Guid.Empty;
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                string checkCommand = @" SELECT PV.Crop.FertiCropId
                                FROM PV.Crop
                                WHERE PV.Crop.CropId = @CropId
                                AND PV.Crop.DomainId = @DomainId;";
                using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(checkCommand))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                    {
                        // Only the first row is read. If several rows match, the one kept depends
                        // on the order the server returns them.
                        if (dataReader.Read())
                        {
                            fertiCropId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertiCropId");
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                SqlDataExceptionHandler<Lanlavik.PV.Common.List.Crop.Crop> sqlDataExceptionHandler = new Core.List.Crop.SqlDataExceptionHandlerCrop();
                // The error is analyzed against a crop carrying only the requested id, so the
                // violation can name that crop.
                sqlDataExceptionHandler.Analyze(sqlException, new Lanlavik.PV.Common.List.Crop.Crop() { Id = cropId }, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return fertiCropId;
        }

        /// <summary>
        /// Recupère un dictionnaire -> ParcelIds avec leur PlotCropIds à partir d'un dictionnaire des PlotId {FertiPlotId, PlotId}
        /// Par default, si le CropId n'est pas rempli, la parcelle hérite directement du couple cultural de la parcelle principale (Mais souvent vide apres DBImport)
        /// </summary>
        /// <param name="fertiPlotMainPlotIds"></param>
        /// <returns> Dictionnaire clé : SecondaryFertiPlotId et Valeur: MainCropId</returns>
        public static BusinessResult<Dictionary<Guid, Guid>> GetMainPlotCropIds(Dictionary<Guid, Guid> fertiPlotMainPlotIds)
        {
            BusinessResult<Dictionary<Guid, Guid>> businessResult = new BusinessResult<Dictionary<Guid, Guid>>
            {
                Value = []
            };

            using (DataAccessSessionFertiPlot dataAccessSession = new DataAccessSessionFertiPlot(null, businessResult))
            {
                string sqlQuery = @"
SELECT 
    T.PropertyId AS SecondaryFertiPlotId, 
    MFP.CropId
FROM PV.FertiPlot MFP
INNER JOIN @Temp T ON T.ParentId = MFP.PlotId
WHERE MFP.DomainId = @DomainId;";
                using (DataAccessCommand sqlCommand = dataAccessSession.CreateSqlCommand(sqlQuery))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Each dictionary entry becomes a row of @Temp. The key is used as PropertyId
                    // (the secondary fertiplot) and the value as ParentId (the main plot).
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidDictionnaryTableParameter("@Temp", fertiPlotMainPlotIds));

                    using (DataAccessReaderResult dataAccessReader = sqlCommand.ExecuteReader())
                    {
                        while (dataAccessReader.Read())
                        {
                            // A main fertiplot without a CropId adds nothing, so its secondary
                            // fertiplot keeps the crop pairs it already had.
                            Guid? cropId = dataAccessReader.GetNullableValue<Guid>("CropId");
                            if (cropId != null)
                            {
                                Guid secondaryFertiPlotId = dataAccessReader.GetValue<Guid>("SecondaryFertiPlotId");
                                // When a secondary fertiplot matches several main rows, the first
                                // crop is kept and each later match is only traced.
                                if (businessResult.Value.ContainsKey(secondaryFertiPlotId))
                                {
                                    //event when 2 dbimport preview actions have the same responsibility day. Not a normal cause.
                                    TraceEventParameters traceEventParameters = new TraceEventParameters();
                                    traceEventParameters.SetProperty("SecondaryFertiPlotId", secondaryFertiPlotId.ToString());
                                    traceEventParameters.SetProperty("CallStack", CommonRule.GetPVCallStack());
                                    Diagnostics.Trace.TrackEvent("PV.FertiDalService.GetMainPlotCropIds", traceEventParameters);
                                }
                                else
                                {
                                    businessResult.Value.Add(secondaryFertiPlotId, cropId.Value);
                                }
                            }
                            //pas else : le fertiplot garde ses couples culturaux qui avaient été affectés au chargement des actions si des cultures étaient associées.
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return businessResult;
        }


        public static List<Guid> GetFertiPlotIds(List<Guid> adviceIds, List<Guid> harvestYearIds, Connect connect, BusinessResult businessResult)
        {
            #region Paramètres en entrée
            // Throws only when both lists are null. A single null list is allowed and simply drops
            // that filter.
            if (adviceIds == null && harvestYearIds == null) { ParameterHelper.CheckNullParameter(adviceIds, "adviceIds"); ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds"); }
            #endregion

            // Stays null when both lists are null or empty, and also when the query fails before
            // the reader opens. A query that runs but finds nothing returns an empty list instead.
            List<Guid> fertiPlotIds = null;

            if ((adviceIds != null && adviceIds.Any()) || (harvestYearIds != null && harvestYearIds.Any()))
            {
                string requeteSQL = @"      SELECT PV.FertiPlot.Id 
                                FROM PV.FertiPlot
                                INNER JOIN PV.Advice 
                                    ON (PV.Advice.FarmId = PV.FertiPlot.FarmId 
                                    AND PV.Advice.HarvestYearId = PV.FertiPlot.HarvestYearId 
                                    AND PV.Advice.DomainId = PV.FertiPlot.DomainId
                                    AND PV.Advice.AdviceKindId = @AdviceKindId)
                                WHERE PV.FertiPlot.DomainId = @DomainId ";
                // The two filters combine with AND. For example, advices {A1,A2} and years {Y1}
                // keep only fertiplots whose farm and year match a fertilization advice among A1
                // or A2 that is also in Y1.
                if (adviceIds != null && adviceIds.Any())
                {
                    requeteSQL = requeteSQL + @"  AND PV.Advice.Id IN (SELECT Id FROM @AdviceIds)";
                }
                if (harvestYearIds != null && harvestYearIds.Any())
                {
                    requeteSQL = requeteSQL + @" AND PV.Advice.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)"; ;
                }

                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    Connect connectLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        using (SqlCommand command = connectLocal.CreateSqlCommand(requeteSQL))
                        {
                            // Table parameters are added only for the lists used in the SQL,
                            // matching the clauses appended above.
                            if (adviceIds != null && adviceIds.Any())
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AdviceIds", adviceIds));
                            }
                            if (harvestYearIds != null && harvestYearIds.Any())
                            {
                                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                            }
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)AdviceKinds.Fertilization));
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                fertiPlotIds = new List<Guid>();
                                while (dataReader.Read())
                                {
                                    Guid fertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                    fertiPlotIds.Add(fertiPlotId);
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandler<FertiPlot> sqlDataExceptionHandler = new SqlDataExceptionHandlerFertiPlot();
                        sqlDataExceptionHandler.Analyze(sqlException, null, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                    // Any violation at all, not just a warning, leaves the read-only scope
                    // uncompleted.
                    if (!businessResult.HasViolations()) { transactionScope.Complete(); }
                }
            }

            return fertiPlotIds;
        }

        /// <summary>
        /// Chargement de l'ensemble des code méthodes utilisées dans une table de description paramétrée. 
        /// la 1ere list est le code méthode et la 2emme list les propriétés datas associés
        /// </summary>
        public static BusinessResult<Dictionary<string, List<string>>> LoadFertiUserDataMethods()
        {
            BusinessResult<Dictionary<string, List<string>>> businessResult = new BusinessResult<Dictionary<string, List<string>>>();
            businessResult.Value = new Dictionary<string, List<string>>();

            // One entry per method code; each property name is appended once for every row that
            // links it.
            using (DataAccessSessionFertiPlot dataAccessSession = new DataAccessSessionFertiPlot(businessResult))
            {
                string requestForAdvice = @"SELECT FV.Code AS PropertyName, FM.Code AS MethodCode
FROM PV_System.FertiVariable FV
    INNER JOIN PV_System.FertiVariableDescription FVD ON FVD.DomainId = FV.DomainId AND FVD.FertiVariableId = FV.Id
    INNER JOIN PV.FertiVarDescChosen FVDC ON FVDC.DomainId = FVD.DomainId AND FVDC.FertiVariableDescriptionId = FVD.Id
    INNER JOIN PV.FertiMethod FM ON FM.DomainId = FVDC.DomainId AND FM.Id = FVDC.FertiMethodId
WHERE FV.DomainId = @DomainId
    AND FVD.FertiVariableDescriptionKindId = 1;";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(requestForAdvice))
                {
                    // This uses the Lanlavik domain parameter, unlike the other queries, which use
                    // the current domain id.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string methodCode = SqlQueryService.GetStringFromDataReader(dataReader, "MethodCode");
                            string propertyName = SqlQueryService.GetStringFromDataReader(dataReader, "PropertyName");
                            // Groups rows by method code. For example, rows (M1,P1), (M1,P2) and
                            // (M2,P1) give M1→[P1,P2] and M2→[P1].
                            if (!businessResult.Value.ContainsKey(methodCode))
                            {
                                businessResult.Value.Add(methodCode, new List<string>());
                            }
                            businessResult.Value[methodCode].Add(propertyName);
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        public static Dictionary<FertiElements, int?> GetMineralIntakes(Guid plotId, FertiElements fertiElement, Connect connect, int yearOld = 0, string mainFormulaNCode = null, bool hasFarmStarAndNForGRENGCOrHNormandieNOColza = false)
        {
            Dictionary<FertiElements, int?> mineralIntakes = [];

            // The availability of the previous mineral N intake decides both the query text and
            // the way the doses are read, so the same flag is passed to both.
            bool isPreviousMineralNIntakeAvailable = FertiDataAvailableHelper.IsPreviousMineralNIntakeAvailable(fertiElement, mainFormulaNCode, hasFarmStarAndNForGRENGCOrHNormandieNOColza);

            string commandQuery = GetMineralIntakesQuery(fertiElement, isPreviousMineralNIntakeAvailable, yearOld);

            // An empty query means there is nothing to read for this element and year offset. An
            // empty dictionary comes back without touching the database.
            if (string.IsNullOrEmpty(commandQuery))
            {
                return mineralIntakes;
            }

            // Uses the connect it is given directly, with no local connection and no catch. It
            // needs a usable connection, and SQL errors propagate to the caller.
            using (SqlCommand sqlCommand = connect.CreateSqlCommand(commandQuery))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // The realized status is stored as a data value string and parsed with the
                // invariant culture to get the integer id.
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(ActionStatuses.Realized), CultureInfo.InvariantCulture)));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", FertiHelperService.OrganicSupplyKindIds));
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

                using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                {
                    // Only the first row is read; when no row comes back, the result stays an
                    // empty dictionary.
                    if (dataReader.Read())
                    {
                        mineralIntakes = ReadMineralIntakeDoses(dataReader, fertiElement, isPreviousMineralNIntakeAvailable);
                    }
                }
            }
            return mineralIntakes;
        }
    }
}

/*
 * Data-access methods that write plot fields: realized yield, crop and variety, map object
 * business kinds, main and previous plot links, action-support guidance and PAC number. Every SQL
 * statement is filtered on the current domain id. Writes run either in a DataAccessSession or in a
 * TransactionScope over a local connection, and each is completed only when the BusinessResult
 * holds no error. Errors go into the BusinessResult. The per-item loops in UpdateCropVarietyPlots,
 * UpdateMainPlotIds and UpdatePreviousIds stop at the first recorded error. UpdateCropVarietyPlots
 * also recomputes each plot's fertilization methods once its crop row is written.
 */
using IW;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Map;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotDalService
    {
        #region UpdateRealizedYield

        /// <summary>
        /// Mise à jour du rendement réalisé pour les parcelles répertoriées
        /// Gestion du lock du rendement réalisé (si la Parcelle ne possède pas dej un lock)
        /// </summary>
        /// <param name="values">
        /// Ensemble de tuples contenant pour chaque parcelle, son Id, le rendement réalisé, l'unité associé et l'etat du boolean du lock
        /// </param>
        /// <param name="connect"></param>
        /// <param name="br">Liste des erreurs</param>
        /// <returns>Liste des supportIds (parcelles) mis à jour</returns>
        public static List<Guid> UpdateRealizedYield(IList<Tuple<Guid, decimal?, Guid?, bool>> values, ConnectBase connect, BusinessResult br)
        {
            // Holds the SupportIds that the OUTPUT clause reports as changed. Empty input returns
            // this empty list without opening a session.
            List<Guid> recordsUpdated = new List<Guid>();
            if (values.Count == 0)
            {
                return recordsUpdated;
            }
            // The four N-lists are joined on their position N, so each list must keep the order of
            // values. A row is updated only when the lock flag changes, when a non-null yield
            // differs, or when both yield and unit are given and the unit differs. A null yield
            // keeps the stored yield and unit. In the yield test, a stored null counts as -1, so
            // it differs from any supplied yield other than -1. Example: yield null with an
            // unchanged lock leaves the row untouched and its id is not returned.
            using (var ds = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            using (var cmd = ds.CreateSqlCommand(FormattableString.Invariant($@"
DECLARE @output TABLE (SupportId UNIQUEIDENTIFIER);
{SyncSqlQueryService.ContextDeclare}
{SyncSqlQueryService.GetContextSetAndWith(string.Empty)},
Src AS (
    SELECT
        SupportIds.Value1 AS SupportId,
        Yields.Value1 AS RealizedYield,
        UnitIds.Value1 AS RealizedYieldUnitId,
        IsLockeds.Value1 AS IsRealizedYieldLocked
    FROM @SupportIds SupportIds
        INNER JOIN @Yields Yields ON Yields.N = SupportIds.N
        INNER JOIN @UnitIds UnitIds ON UnitIds.N = SupportIds.N
        INNER JOIN @IsLockeds IsLockeds ON IsLockeds.N = SupportIds.N
    )
UPDATE PV.Plot
SET
    IsRealizedYieldLocked = Src.IsRealizedYieldLocked,
    RealizedYield = CASE WHEN Src.RealizedYield IS NOT NULL THEN Src.RealizedYield ELSE Dst.RealizedYield END,
    RealizedYieldUnitId =  CASE WHEN  Src.RealizedYield IS NOT NULL AND Src.RealizedYieldUnitId IS NOT NULL THEN Src.RealizedYieldUnitId ELSE Dst.RealizedYieldUnitId END
OUTPUT INSERTED.SupportId INTO @output
FROM PV.Plot Dst
    INNER JOIN Src ON Dst.SupportId = Src.SupportId
WHERE
    Dst.DomainId = @DomainId
    AND (
        Dst.IsRealizedYieldLocked <> Src.IsRealizedYieldLocked
        OR (
            /* Uniquement si on a une valeur pour Src.RealizedYield */
            Src.RealizedYield IS NOT NULL AND
            ISNULL(Dst.RealizedYield, -1) <> ISNULL(Src.RealizedYield, -1)
        )
        OR (
            /* Uniquement si on a une valeur pour Src.RealizedYield + Src.RealizedYieldUnitId */
            Src.RealizedYield IS NOT NULL AND Src.RealizedYieldUnitId IS NOT NULL AND
            ISNULL(Dst.RealizedYieldUnitId, '00000000-0000-0000-0000-000000000000') <> ISNULL(Src.RealizedYieldUnitId, '00000000-0000-0000-0000-000000000000')
        )
    )
SELECT SupportId FROM @output
")))
            {
                // Restricts the update to plots of the current domain, so ids from another domain
                // match nothing.
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@SupportIds", values.Select(item => item.Item1).ToList()));
                cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Yields", values.Select(item => item.Item2).ToList()));
                cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@UnitIds", values.Select(item => item.Item3).ToList()));
                // The lock flag is sent as 1 or 0 to fill the IsLockeds list.
                cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@IsLockeds", values.Select(item => item.Item4 ? 1 : 0).ToList()));

                // Fills the sync context that the ContextDeclare and GetContextSetAndWith
                // fragments expect, using this class's SyncConcept.
                SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);

                // One row per plot actually modified. Plots filtered out by the WHERE clause are
                // absent from the result.
                using (DataAccessReaderResult reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        recordsUpdated.Add(reader.GetGuid(0));
                    }
                }
                // The session is completed only if no error was recorded while reading. Otherwise
                // it is disposed uncompleted.
                if (br.IsSuccess)
                {
                    ds.Complete();
                }
            }
            return recordsUpdated;
        }

        #endregion

        #region UpdateCropVarietiesPlots

        /// <summary>
        /// Dal qui update culture et variété d'une collection de parcelles
        /// </summary>
        public static void UpdateCropVarietyPlots(PlotCollection plots, ConnectBase connect, BusinessResult businessResult)
        {
            // Contrôle des paramètres (null puisque on ne fera pas l'update si null)
            ParameterHelper.CheckNullParameter(plots, "plots");
            // A null result is replaced by a local one, so errors recorded then cannot reach the
            // caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (DataAccessSession<SqlDataExceptionHandlerPlot> ds = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                #region Commande SQL

                // @OldCropId is read before the update so the second block can tell whether the
                // plot had no crop yet. If so, it copies objective yield, units, destination,
                // regrowth and residue defaults from the new crop. The attachment kind comes from
                // the botanical species of the matching harvest in the Lanlavik domain. The
                // C.CropId IS NOT NULL filter skips that copy when @CropId matches no crop in the
                // domain, so the LEFT JOIN cannot overwrite values with nulls.
                string updateCropIdAndVarietyIdQuery = @"
DECLARE @OldCropId uniqueidentifier = (SELECT P.CropId FROM PV.Plot P WHERE P.Id = @Id AND P.DomainId = @DomainId);

UPDATE PV.Plot SET 
    PV.Plot.CropId = @CropId,
    PV.Plot.VarietyId = @VarietyId,
    PV.Plot.ImageId = @ImageId
WHERE PV.Plot.Id = @Id
AND PV.Plot.DomainId = @DomainId;

/*  Lorsque la culture était vide => on affecte l'objectif et l'unité de la culture
    On fait ça ici car l'assolement gère coté client cette maj de rendement après l'ajout d'intervention
    Par contre, l'ajout d'interv depuis le journal ne fonctionnait pas */

IF (@OldCropId IS NULL)
BEGIN
    UPDATE P 
    SET P.ObjectiveYield = C.ObjectiveYield,
    P.YieldUnitId = C.UnitId,
    P.IsRealizedYieldLocked = 0,
    P.RealizedYieldUnitId = C.UnitId,
    P.CropDestinationId = C.CropDestinationId,
    P.RegrowthId = C.RegrowthId,
    P.ResiduesId = C.ResiduesId,
    P.ResidueYield = C.ResidueYield,
    P.ResidueYieldUnitId = C.ResidueYieldUnitId,
    P.AttachmentKindId = BS.AttachmentKindId
    FROM PV.Plot P
        LEFT OUTER JOIN PV.Crop C ON C.CropId = @CropId AND C.DomainId = P.DomainId
        LEFT OUTER JOIN PV.Harvest H ON C.CropId = H.Id AND C.DomainId = H.DomainId
        LEFT OUTER JOIN PV_System.BotanicalSpecies BS ON BS.Id = H.BotanicalSpeciesId AND BS.DomainId = @LanlavikDomainId
    WHERE P.Id = @Id
        AND P.DomainId = @DomainId
        AND C.CropId IS NOT NULL
END";

                #endregion

                // One helper instance serves every plot in the loop.
                var fertiService = new PlotFertiEngineHelperService();

                foreach (Common.Parcels.Plot.Plot plot in plots) // Pour chaque parcelle
                {
                    // Stops at the first recorded error. The session is then left uncompleted, so
                    // earlier plots in the batch are not committed through it.
                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }
                    // A fresh command per plot, with all six parameters set each time.
                    using (DataAccessCommand cmd = ds.CreateSqlCommand(updateCropIdAndVarietyIdQuery))
                    {
                        cmd.SetParam("@CropId", plot.PlotCrop.CropId);
                        cmd.SetParam("@VarietyId", plot.PlotCrop.VarietyId);
                        cmd.SetParam("@ImageId", plot.PlotDescription.ImageId);
                        cmd.SetParam("@Id", plot.Id);
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                        // Rows from both UPDATE statements add into the count. A missing plot
                        // leaves @OldCropId null, but the second UPDATE also matches no row, so
                        // zero means the plot is absent from the domain.
                        var result = cmd.ExecuteNonQuery();
                        // S'il n'y a pas de mise à jour (parcelle n'existe pas, on passe à la suivante)
                        if (result.CommandResult == 0)
                        {
                            continue;
                        }
                        // Fertilization methods are computed from the in-memory plot, which
                        // carries the new crop, on the session's own connection. The cast requires
                        // that connection to be a Connect.
                        var plotWithFertiMethods = fertiService.ComputePlotsFertiMethod([plot], (Connect)ds.Connection);
                        if (plotWithFertiMethods.Count > 0)
                        {
                            // Mise à jour des méthodes de fertilisations des parcelles
                            UpdatePlotFertiMethods(plotWithFertiMethods[0], (Connect)ds.Connection, businessResult);
                        }
                    }
                }
                // Commits the crop, variety and fertilization updates together, only when every
                // plot succeeded.
                if (businessResult.IsSuccess)
                {
                    ds.Complete();
                }
            }
        }

        #endregion

        #region SetObjectBusinessKind

        // pour Pour chaque PlotMapObject, on associe la bonne valeur d'objectBusinessKindId
        public static void SetObjectBusinessKind(IReadOnlyCollection<PlotMapObject> plots, ConnectBase conn, BusinessResult br)
        {
            // Nothing to look up or assign for an empty collection.
            if (plots.Count == 0)
            {
                return;
            }
            // Plot kinds are converted to object kinds and deduplicated, so the business-kind
            // lookup runs once for the whole batch.
            var plotObjectKindIds = new HashSet<ObjectKind>(plots.Select(item => PVPlotKindToObjetKind((PVPlotKinds)item.Plot.PlotCrop.PVPlotKindId)));
            Dictionary<ObjectKind, Guid> plotObjectKindIdDicoForPlot = MapObjectDalService.GetObjectBusinessKindIds(SheetBusinessKindKind.MapSheetBusinessKind,
                                                                                                                    plotObjectKindIds,
                                                                                                                    conn,
                                                                                                                    br).ToDictionary(item => item.Item1, item => item.Item2);
            foreach (PlotMapObject item in plots)
            {
                // The indexer throws KeyNotFoundException if the lookup returned no business kind
                // for some plot's object kind.
                item.MapObject.ObjectBusinessKindId = plotObjectKindIdDicoForPlot[PVPlotKindToObjetKind((PVPlotKinds)item.Plot.PlotCrop.PVPlotKindId)];
            }
        }

        #endregion

        #region UpdateMainPlotIds

        /// <summary>
        /// Met à jour les couverts principaux (MainPlotId) des couverts
        /// </summary>
        /// <param name="plotFilter"> Le filtre des couverts</param>
        /// <param name="mainPlotIds"> Dictionnaire des couverts à mettre à jour</param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public static void UpdateMainPlotIds(PlotFilter plotFilter, Dictionary<Guid, Guid> mainPlotIds, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mainPlotIds, "mainPlotIds");
            ParameterHelper.CheckNullParameter(plotFilter, nameof(plotFilter));
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            SyncSqlQueryService.CheckSyncNullParameter(plotFilter.FilterInfoLevels == FilterInfoLevels.ContextChange);
            // The scope option is derived from the connect argument. The local connection is
            // obtained inside the scope and released in the finally block.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(
                DalHelper.GetTransactionScopeOption(connect)))
            {
                ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
                #region Commande SQL

                // Keys of mainPlotIds are plot ids and values are the main plot ids assigned to
                // them, one UPDATE per key.
                string updateMainPlotIdCommand = @"
UPDATE PV.Plot SET 
    MainPlotId = @MainPlotId
WHERE PV.Plot.DomainId = @DomainId 
AND PV.Plot.Id = @PlotId;";

                #endregion
                try
                {
                    foreach (Guid item in mainPlotIds.Keys)
                    {
                        try
                        {
                            using (SqlCommand cmd = connectLocal.CreateSqlCommand(updateMainPlotIdCommand))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", item));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MainPlotId", mainPlotIds[item]));
                                // Applies the sync context to the command through SyncConcept, as
                                // the yield update does.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                                // Zero affected rows means the plot is missing in this domain.
                                // Under a ContextChange filter that is tolerated and the loop goes
                                // on to the next key.
                                if ((cmd.ExecuteNonQuery() == 0) && (plotFilter.FilterInfoLevels != FilterInfoLevels.ContextChange))
                                {
                                    businessResult.EntitiesRef[new Common.Parcels.Plot.Plot { Id = item }].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Update, "Common.Message.ErrorEntityNotExist");
                                    // Returning before ts.Complete leaves the scope uncompleted,
                                    // so updates already made in this loop are rolled back.
                                    return;
                                }
                            }
                        }
                        catch (SqlException exception)
                        {
                            // A SQL error is turned into a violation attached to the failing plot
                            // id, and the method returns without completing the scope.
                            new SqlDataExceptionHandlerPlot().Analyze(exception, new Common.Parcels.Plot.Plot { Id = item }, businessResult);
                            return;
                        }
                    }
                }
                finally
                {
                    // Runs on every path, including the early returns, so the local connection is
                    // always released.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                // Completes the scope only when neither a missing plot nor a SQL error was
                // recorded.
                if (businessResult.IsSuccess)
                {
                    ts.Complete();
                }
            }
        }
        #endregion

        #region UpdatePreviousIds
        /// <summary>
        /// Met à jour les Previous des couverts 
        /// </summary>
        /// <param name="plotIds"> dictionnaire des couverts à mettre à jour</param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public static void UpdatePreviousIds(Dictionary<Guid, Guid> plotIds, Connect connect, BusinessResult businessResult)
        {
            // Contrôle des paramètres (null puisque on ne fera pas l'update si null)
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            // A null result is replaced locally. A missing plot or SQL error then still stops the
            // loop, but the caller never sees the violation.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (var ts = TransactionScopeHelper.GetNewTransactionScope(
                DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                #region Commande SQL

                // The WHERE clause matches MainPlotId, so each key is a main plot id. Every plot
                // under that main plot gets the dictionary value as its PreviousPlotId.
                string updatePreviousPlotIdCommand = @"
UPDATE PV.Plot SET
    PreviousPlotId = @PreviousId
WHERE PV.Plot.DomainId = @DomainId AND
MainPlotId = @PlotId ;";

                #endregion
                try
                {
                    foreach (var item in plotIds.Keys)
                    {
                        try
                        {
                            using (var cmd = connectLocal.CreateSqlCommand(updatePreviousPlotIdCommand))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", item));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PreviousId", plotIds[item]));
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                                // Zero rows means no plot in the domain has this main plot id.
                                // That is reported as a not-found error on that id, and the scope
                                // is left uncompleted.
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    businessResult.EntitiesRef[new Common.Parcels.Plot.Plot { Id = item }].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Update, "Common.Message.ErrorEntityNotExist");
                                    return;
                                }
                            }
                        }
                        catch (SqlException exception)
                        {
                            // The SQL error is analyzed against the failing key, and the method
                            // returns before the scope is completed.
                            new SqlDataExceptionHandlerPlot().Analyze(exception, new Common.Parcels.Plot.Plot { Id = item }, businessResult);
                            return;
                        }
                    }
                }
                finally
                {
                    // Releases the local connection even after an early return.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                if (businessResult.IsSuccess)
                {
                    ts.Complete();
                }
            }
        }

        /// <summary>
        /// Each key is a guidance id. Its list must hold the action id at index 0 and the support
        /// id at index 1, and any further elements are ignored. A list shorter than two throws
        /// ArgumentOutOfRangeException. Because the guidance is the key, one dictionary can set
        /// each guidance id on only one action support.
        /// </summary>
        private static void UpdateActionSupportGuidances(Dictionary<Guid, List<Guid>> guidanceActionSupports, Connect connect, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            using (var ts = TransactionScopeHelper.GetNewTransactionScope(
                DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                #region Requête SQL

                string updateActionSupportGuidanceCommand = @"
UPDATE PV.ActionSupport SET
    PV.ActionSupport.GuidanceId = @GuidanceId                                            
WHERE PV.ActionSupport.DomainId = @DomainId
AND PV.ActionSupport.ActionId = @ActionId
AND PV.ActionSupport.SupportId = @SupportId;";

                #endregion
                try
                {
                    foreach (var item in guidanceActionSupports)
                    {
                        // The command is created per entry, so parameters are rebuilt for each
                        // guidance.
                        using (var cmd = connectLocal.CreateSqlCommand(updateActionSupportGuidanceCommand))
                        {
                            try
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@GuidanceId", item.Key));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", item.Value[0]));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", item.Value[1]));
                                // The affected-row count is ignored, so an unmatched action and
                                // support pair records no error.
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException exception)
                            {
                                // Unlike UpdateMainPlotIds and UpdatePreviousIds, a SQL error is
                                // recorded and the loop continues with the next entry. The scope
                                // is then not completed, because IsSuccess is false.
                                new SqlDataExceptionHandlerAction().Analyze(exception, businessResult);
                            }
                        }
                    }
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                // Any SQL error in the loop prevents completion, so all guidance updates roll back
                // together.
                if (businessResult.IsSuccess)
                {
                    ts.Complete();
                }
            }
        }
        #endregion

        #region UpdatePlotPACNumber

        /// <summary>
        /// Mise à jour du numéro de PAC de la parcelle
        /// </summary>
        /// <param name="connect">Connexion bdd</param>
        /// <param name="plotId">Identifiant de la parcelle</param>
        /// <param name="pacNumber">Numéro de parcelle PAC</param>
        public static void UpdatePlotPACNumber(ConnectBase connect, Guid plotId, int? pacNumber)
        {
            // The BusinessResult is local and never returned, so a failure here is not reported to
            // the caller beyond leaving the session uncompleted.
            var businessResult = new BusinessResult();
            // A null pacNumber is passed as a parameter value. An unknown PlotPACId or a PlotPAC
            // row from another domain updates nothing, and nothing reports it.
            const string sqlStr = @"
UPDATE PV.PlotPAC SET
    PV.PlotPAC.PACNumber = @PACNumber
WHERE PV.PlotPAC.PlotPACId = @PlotId
AND DomainId = @DomainId";
            using (var ds = new DataAccessSession<DataAccessExceptionHandler>(connect, businessResult))
            {
                using (DataAccessCommand cmd = ds.CreateSqlCommand(sqlStr))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@PlotId", plotId);
                    cmd.SetParam("@PACNumber", pacNumber);
                    // The affected-row count is not checked.
                    cmd.ExecuteNonQuery();
                }
                // Completes the session only if the exception handler recorded no error during the
                // update.
                if (businessResult.IsSuccess)
                {
                    ds.Complete();
                }
            }
        }
        #endregion
    }
}

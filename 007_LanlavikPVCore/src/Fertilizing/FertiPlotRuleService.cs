/*
 * Checks FertiPlot data against the database of the current domain. It finds the FertiPlot stored
 * for a plot, verifies that the crops, units, soil analysis, variety, city, farm, harvest year and
 * fertilizers a FertiPlot refers to still exist, and detects whether stored fields used by the
 * fertilization calculation differ from the in-memory ones. Every query is filtered by the domain
 * parameter from SqlQueryService. CheckLinkedData runs the reference checks in order: crop and
 * unit references first, the other descriptive references only while the result is still a
 * success, then fertilizer references. Existence checks go through one SyncFertiPlotRuleService
 * created on first use, and SQL errors are turned into violations by the SqlDataExceptionHandler
 * classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Service hébergeant les principaux unitaires d'un FertiPlot
    /// </summary>
    public class FertiPlotRuleService
    {
        #region Properties

        /// <summary>
        /// Backing field for the sync rule service; it stays null until the
        /// SyncFertiPlotRuleService property is first read.
        /// </summary>
        private SyncFertiPlotRuleService _syncFertiPlotRuleService;
        /// <summary>
        /// Service contenant les règles de synchro d'un Fertiplot
        /// </summary>
        public SyncFertiPlotRuleService SyncFertiPlotRuleService
        {
            get
            {
                // Created on first access and then reused, so every check made through this
                // instance shares one SyncFertiPlotRuleService.
                if (_syncFertiPlotRuleService == null)
                {
                    _syncFertiPlotRuleService = new SyncFertiPlotRuleService();
                }
                return _syncFertiPlotRuleService;
            }
        }

        #endregion

        #region Controle métier

        /// <summary>
        /// Méthode permettant de trouver un parcellaire dans une fertilisation
        /// </summary>
        /// <param name="plotId">Identifiant du parcellaire à trouver</param>
        /// <param name="connect">Un objet de connexion.</param>
        /// <param name="businessResult">Un BusinessResul</param>
        /// <returns>FertiPlot encore Id du Fertiplot trouver</returns>
        public Guid? GetExistingFertiPlot(Guid plotId, Connect connect, BusinessResult businessResult)
        {
            // Stays null when no row matches the plot in the current domain, or when the query
            // fails before a row is read.
            Guid? fertiPlotId = null;

            // A result created here is local, so SQL violations then reach no caller; it still
            // decides below whether the transaction scope is completed.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string request = @"    SELECT
                                        PV.FertiPlot.Id
                                 FROM
                                        PV.FertiPlot
                                 WHERE
                                        PV.FertiPlot.PlotId = @PlotId
                                        AND
                                        PV.FertiPlot.DomainId = @DomainId ; ";
            // The scope option comes from DalHelper based on the caller's connect. The scope is
            // completed only when the result holds no violations, and that check also counts
            // violations the caller's result already carried.
            using (System.Transactions.TransactionScope transScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The connection comes from DalHelper for the caller's connect and is handed back
                // to DisposeConnectLocal in finally, whether the query succeeded or failed.
                Connect connectSql = DalHelper.GetConnectLocal(connect);
                try
                {
                    using (SqlCommand command = connectSql.CreateSqlCommand(request))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

                        using (Microsoft.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader())
                        {
                            // If several rows match, each read overwrites the previous id, so the
                            // last row returned wins.
                            while (dataReader.Read())
                            {
                                fertiPlotId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            }
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException e)
                {
                    // SQL errors are recorded in businessResult instead of being thrown, so the
                    // method returns null or the id read so far. If the handler adds violations,
                    // the scope is also not completed.
                    SqlDataExceptionHandlerFertiPlot handler = new SqlDataExceptionHandlerFertiPlot();
                    handler.Analyze(e, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectSql, connect);
                }
                if (!businessResult.HasViolations())
                {
                    transScope.Complete();
                }
            }
            return fertiPlotId;
        }

        /// <summary>
        /// Méthode qui contrôle les données liées aux données de synchros.
        /// </summary>
        /// <param name="fertiPlots">Les FertiPlots à contrôler.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void CheckLinkedData(FertiPlotCollection fertiPlots, BusinessResult businessResult)
        {
            // Throws through ParameterHelper when fertiPlots is null, before any check runs.
            ParameterHelper.CheckNullParameter(fertiPlots, "fertiPlots");
            if (businessResult == null)
            {
                // With a null argument the merged results live only in this local object, so the
                // caller gets no messages back.
                businessResult = new BusinessResult();
            }

            // Crop and unit references are checked first; the merged result decides whether the
            // next group runs.
            businessResult.Merge(CheckFertiPlotLinkedCropData(fertiPlots));
            // Contrôle des autres données seulement aucune liée à des cultures n'a été supprimée
            if (businessResult.IsSuccess)
            {
                // IsSuccess covers everything in businessResult, including entries the caller put
                // there earlier, so a result that was already failing also skips this group.
                businessResult.Merge(CheckFertiPlotLinkedOtherData(fertiPlots));
            }

            // Fertilizer references are checked whatever the earlier outcome, and this call writes
            // straight into the same businessResult.
            CheckFertilizerLinkedData(fertiPlots, businessResult);
        }

        /// <summary>
        /// Méthode de controle des données métier liées dans les cultures
        /// </summary>
        /// <param name="fertiPlots">Les FertiPlots à contrôler.</param>
        /// <returns>Résultat métier</returns>
        private BusinessResult CheckFertiPlotLinkedCropData(FertiPlotCollection fertiPlots)
        {
            // Each check below writes into this fresh result, and the method returns at the first
            // one that leaves it unsuccessful, so at most one kind of missing reference is
            // reported. Crop ids are looked up in PV.Crop by CropId under DataKinds.Farming, and
            // unit ids in PV.Unit by Id under DataKinds.FarmingUnits; all checks use the same
            // message id and error kind.
            BusinessResult businessResult = new BusinessResult();

            // Current, undersown, previous and penultimate crop ids are checked in that order,
            // each against PV.Crop.
            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.CropId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Crop", "CropId", DataKinds.Farming, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.UndersownCropId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Crop", "CropId", DataKinds.Farming, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.PreviousCropId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Crop", "CropId", DataKinds.Farming, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.PenultimateCropId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Crop", "CropId", DataKinds.Farming, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // Yield unit ids for the current, previous, penultimate and residue yields are then
            // checked against PV.Unit.
            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.YieldUnitId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Unit", "Id", DataKinds.FarmingUnits, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.PreviousYieldUnitId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Unit", "Id", DataKinds.FarmingUnits, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.PenultimateYieldUnitId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Unit", "Id", DataKinds.FarmingUnits, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // This last check has no early return because its result is returned as it stands.
            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.ResidueYieldUnitId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Unit", "Id", DataKinds.FarmingUnits, null, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Méthode de contrôle des données liées (hors cultures)
        /// </summary>
        /// <param name="fertiPlots">Les FertiPlots à contrôler.</param>
        /// <returns>Résultat métier.</returns>
        private BusinessResult CheckFertiPlotLinkedOtherData(FertiPlotCollection fertiPlots)
        {
            // Follows the same stop-at-first-failure pattern as the crop checks, over the non-crop
            // references: soil analysis, variety, city, farm and harvest year, each with its own
            // table, key column and data kind.
            BusinessResult businessResult = new BusinessResult();

            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.SoilAnalysisId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.SoilAnalysis", "Id", DataKinds.Farming, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.VarietyId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Variety", "VarietyId", DataKinds.Farming, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // Plots with a null or empty CityId are left out of the city check, since the selector
            // below parses the string with new Guid, which throws FormatException on text that is
            // not a GUID.
            FertiPlotCollection fertiPlotsWithCity = new FertiPlotCollection(fertiPlots.Where(item => !String.IsNullOrEmpty(item.FertiPlotDescription.CityId)));
            SyncFertiPlotRuleService.CheckExistingData(fertiPlotsWithCity, fertiPlot => new Guid(fertiPlot.FertiPlotDescription.CityId), new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.City", "Id", DataKinds.FarmingUnits, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            // Farm ids are looked up in PV.Farm by FarmId, and harvest years in PV.HarvestYear by
            // Id.
            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.FarmId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.Farm", "FarmId", DataKinds.Farming, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return businessResult;
            }

            SyncFertiPlotRuleService.CheckExistingData(fertiPlots, fertiPlot => fertiPlot.FertiPlotDescription.HarvestYearId, new SyncFertiPlotMessageParameters() { MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage", ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.HarvestYear", "Id", DataKinds.FarmingUnits, null, businessResult);

            return businessResult;
        }

        /// <summary>
        /// Méthode qui contrôle les données liées aux Fertilizer.
        /// </summary>
        /// <param name="fertiPlots">Les FertiPlots à contrôler.</param>
        /// <param name="businessResult">Résultat métier.</param>
        public void CheckFertilizerLinkedData(FertiPlotCollection fertiPlots, BusinessResult businessResult)
        {
            // Fertilizer ids used by each plot's previous inputs are gathered with duplicates
            // kept; plots with no previous input description or an empty fertilizer list add
            // nothing.
            ParameterHelper.CheckNullParameter(fertiPlots, "fertiPlots");

            List<Guid> listFertilizerIdToCheck = new List<Guid>();

            foreach (FertiPlot fertiPlot in fertiPlots)
            {
                if (fertiPlot.PreviousInputDescription != null
                    && fertiPlot.PreviousInputDescription.PreviousInputFertilizers != null
                    && fertiPlot.PreviousInputDescription.PreviousInputFertilizers.Any())
                {
                    listFertilizerIdToCheck.AddRange(fertiPlot.PreviousInputDescription.PreviousInputFertilizers.Select(item => item.FertilizerId));
                }
            }

            //Aucune fertilisation récupérée
            if (!listFertilizerIdToCheck.Any())
            {
                // Returning here skips the null check on businessResult and opens no connection.
                return;
            }

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // @FertilizerIds is a table-valued parameter built by SqlQueryService from the
            // gathered ids; the query returns those ids that exist in the current domain.
            string request = @"    SELECT
                                            PV.Fertilizer.FertilizerId
                                     FROM
                                            PV.Fertilizer
                                     WHERE
                                            PV.Fertilizer.FertilizerId IN (SELECT Id FROM @FertilizerIds)
                                            AND
                                            PV.Fertilizer.DomainId = @DomainId ; ";

            List<Guid> listExistingFertilizerIds = new List<Guid>();
            // This lookup uses its own new Connect, since the method takes no connection from the
            // caller; it is opened after the command is created.
            using (Connect connectRuleRef = new Connect())
            {
                using (SqlCommand command = connectRuleRef.CreateSqlCommand(request))
                {
                    connectRuleRef.Open();
                    try
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", listFertilizerIdToCheck));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        using (Microsoft.Data.SqlClient.SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                Guid fertilizerId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertilizerId");
                                listExistingFertilizerIds.Add(fertilizerId);
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException e)
                    {
                        // The SQL error is first recorded in businessResult and then rethrown, so
                        // the caller both sees the exception and finds the handler's entries on
                        // the result.
                        SqlDataExceptionHandlerFertilizer handler = new SqlDataExceptionHandlerFertilizer();
                        handler.Analyze(e, businessResult);
                        throw;
                    }
                }
            }

            // Ids that are referenced but not found; for example, referenced {A, B, A} and found
            // {A} give {B}.
            List<Guid> listFertilizerIdDeletedInDb = listFertilizerIdToCheck.Except(listExistingFertilizerIds).Distinct().ToList();

            if (listFertilizerIdDeletedInDb != null && listFertilizerIdDeletedInDb.Count > 0)
            {
                // Plots are scanned in collection order, and the method returns at the first
                // previous-input fertilizer whose id is missing. One sync message is therefore
                // added, for the first affected plot only, however many plots or fertilizers are
                // affected.
                foreach (FertiPlot fertiPlot in fertiPlots)
                {
                    if (fertiPlot.PreviousInputDescription != null
                        && fertiPlot.PreviousInputDescription.PreviousInputFertilizers != null
                        && fertiPlot.PreviousInputDescription.PreviousInputFertilizers.Count > 0)
                    {
                        foreach (PreviousInputFertilizer previousInputFertilizer in fertiPlot.PreviousInputDescription.PreviousInputFertilizers)
                        {
                            if (listFertilizerIdDeletedInDb.Contains(previousInputFertilizer.FertilizerId))
                            {
                                // The message is attached to this plot through the sync service,
                                // with the same message id and error kind as the other reference
                                // checks.
                                SyncFertiPlotRuleService.AddBusinessSyncMessage(fertiPlot,
                                                                                new SyncFertiPlotMessageParameters()
                                                                                {
                                                                                    MessageId = "Core.Fertilizing.Message.SyncFertiPlotMessage",
                                                                                    ErrorKind = Lanlavik.Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                                                                                }, null, businessResult);
                                return;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Méthode qui vérifie si le fertiplot a besoin d'un calcul de fertilisation ou non
        /// </summary>
        /// <param name="fertiPlot">Le FertiPlot dont on veut vérifier</param>
        /// <returns>Retourne un Businessresult</returns>
        public BusinessResult CheckFertiCalcNeed(FertiPlot fertiPlot)
        {
            // Throws through ParameterHelper when fertiPlot is null.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(fertiPlot, "fertiPlot");
            string request;
            BusinessResult businessResult = new BusinessResult();

            // The query returns 1 only when a row with this id exists in the current domain and at
            // least one of crop, harvesting date, soil kind, total CaCO3 content or N balance
            // starting date differs from the values passed in; a missing row gives 0. For the
            // nullable crop and soil kind ids, the extra IS NULL clauses are needed because <>
            // with a NULL on either side is never true, so a change to or from NULL would
            // otherwise go unnoticed.
            request = @"IF EXISTS(SELECT PV.FertiPlot.Id
                                FROM PV.FertiPlot
                                WHERE PV.FertiPlot.Id = @Id
                                AND PV.FertiPlot.DomainId = @DomainId 
                                AND (PV.FertiPlot.CropId <> @CropId
                                        OR (PV.FertiPlot.CropId IS NULL AND @CropId IS NOT NULL)
                                        OR (PV.FertiPlot.CropId IS NOT NULL AND @CropId IS NULL)
                                        OR PV.FertiPlot.HarvestingDate <> @HarvestingDate
                                        OR PV.FertiPlot.SoilKindId <> @SoilKindId
                                        OR (PV.FertiPlot.SoilKindId IS NULL AND @SoilKindId IS NOT NULL)
                                        OR (PV.FertiPlot.SoilKindId IS NOT NULL AND @SoilKindId IS NULL)
                                        OR PV.FertiPlot.TotalCaCO3Content <> @TotalCaCO3Content
                                        OR PV.FertiPlot.NBalanceStartingDate <> @NBalanceStartingDate
                                    )
                                )

                            SELECT 1
                        ELSE
                            SELECT 0;";
            // Runs on its own new connection, opened before the command is created.
            using (Connect connectDB = new Connect())
            {
                connectDB.Open();
                try
                {
                    using (SqlCommand command = connectDB.CreateSqlCommand(request))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fertiPlot.Id));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", fertiPlot.FertiPlotDescription.CropId));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@HarvestingDate", fertiPlot.FertiPlotDescription.HarvestingDate));
                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SoilKindId", fertiPlot.FertiPlotDescription.SoilKindId));
                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@TotalCaCO3Content", fertiPlot.FertiPlotDescription.TotalCaCO3Content));
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@NBalanceStartingDate", fertiPlot.FertiPlotDescription.NBalanceStartingDate));

                        // SELECT 1 and SELECT 0 return an int, so the scalar is unboxed as int. A
                        // 1 adds a warning that carries the plot id as its message argument, and a
                        // 0 leaves the result empty.
                        if (((int)command.ExecuteScalar()) == 1)
                        {
                            businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForFertiPlot, "Core.Fertilizing.Message.FertiCalcNeededWarning", fertiPlot.Id.ToString());
                        }
                    }
                }
                catch (Microsoft.Data.SqlClient.SqlException e)
                {
                    // SQL errors are analyzed into the returned result and not rethrown, so the
                    // caller must inspect it; no warning about the calculation is added in that
                    // case.
                    SqlDataExceptionHandlerFertiPlot handler = new SqlDataExceptionHandlerFertiPlot();
                    handler.Analyze(e, businessResult);
                }
            }
            return businessResult;
        }

        #endregion
    }
}

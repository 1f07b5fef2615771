/*
 * Checks business rules for effluent stock records against the SQL database and reports problems
 * as violations in a BusinessResult. CheckUsedEffluentStock narrows the caller's list of ids in
 * place, and it is the only method here that rethrows SQL errors. The unicity and consistency
 * checks each open their own Connect and flag the FertilizerId or FarmId property.
 * CheckEffluentStockExistence answers with a nullable bool. CheckLinkedData passes existence
 * checks for referenced fertilizer, farm and harvest year rows to SyncEffluentStockRuleService,
 * stopping at the first category that fails. The only instance state is a lazily created
 * SyncEffluentStockRuleService behind a public property.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// Permet de réaliser les vérifications des règles métier des Stocks d'Effluents
    /// </summary>
    public class EffluentStockRuleService : ServiceBase
    {
        /// <summary>
        /// Permet de déterminer quel stock d'effluents est toujours utilisé
        /// </summary>
        /// <param name="effluentStockIds">liste des identifiants des effluents stocks</param>
        /// <param name="connect">connexion BD</param>
        /// <param name="businessResult">résultats du métier</param>
        public void CheckUsedEffluentStock(List<Guid> effluentStockIds, Connect connect, BusinessResult businessResult)
        {
            // Assigned once before the loop; the same text is reused for every id.
            string sqlQuery = string.Empty;
            // Ids that have at least one matching row; after the loop they are removed from the
            // caller's list.
            List<Guid> usedEffluentStockIds = new List<Guid>();

            // A null or empty list returns at once without opening a transaction or touching the
            // database, so the list stays as it was.
            if ((effluentStockIds != null) && (effluentStockIds.Any()))
            {
                // Scope transaction locale
                using (System.Transactions.TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    // Obtained from the caller's connection by DalHelper and handed back with it
                    // to DisposeConnectLocal in the finally block, so these two calls must stay
                    // paired.
                    Connect connectLocal = null;

                    // Récupération de la connexion BD
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The query treats a stock as used when an AverageLivestock row of the same
                    // farm and harvest year is linked through AverageLivestock_Fertilizer to the
                    // fertilizer the stock holds, with every join kept within one domain.
                    try
                    {
                        // Recherche des effluents stock utilisés
                        sqlQuery = @"Select PV.AverageLivestock.Id 
                                                                from PV.AverageLivestock 
                                                                inner join PV.AverageLivestock_Fertilizer on PV.AverageLivestock_Fertilizer.AverageLivestockId=PV.AverageLivestock.Id 
                                                                and PV.AverageLivestock.DomainId=PV.AverageLivestock_Fertilizer.DomainId
                                                                inner join PV.Fertilizer on PV.AverageLivestock_Fertilizer.FertilizerId=PV.Fertilizer.FertilizerId 
                                                                and PV.Fertilizer.DomainId=PV.AverageLivestock_Fertilizer.DomainId
                                                                inner join PV.EffluentStock on PV.Fertilizer.FertilizerId=PV.EffluentStock.FertilizerId 
                                                                and PV.EffluentStock.DomainId=PV.Fertilizer.DomainId
                                                                where PV.EffluentStock.Id=@EffluentStockId 
                                                                and PV.EffluentStock.DomainId=@DomainId 
                                                                and PV.AverageLivestock.FarmId=PV.EffluentStock.FarmId 
                                                                and PV.AverageLivestock.HarvestYearId=PV.EffluentStock.HarvestYearId";

                        // One query per id, so ten ids cost ten round trips inside the same
                        // transaction scope.
                        foreach (Guid effluentStockId in effluentStockIds)
                        {
                            // A fresh command is built for each id, so the previous id's
                            // parameters never carry over.
                            using (var command = connectLocal.CreateSqlCommand(sqlQuery))
                            {
                                command.Parameters.Clear();

                                // Paramètres Query
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // DomainId comes from SqlQueryService and EffluentStockId is the
                                // current loop value; both names must match the placeholders in
                                // the query text.
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@EffluentStockId", effluentStockId));

                                using (SqlDataReader readerCommand = command.ExecuteReader())
                                {
                                    // Only the presence of a row matters, so reading the first one
                                    // is enough and any further rows are ignored.
                                    if (readerCommand.Read())
                                    {
                                        // Example: for ids A, B and C where only B has a linked
                                        // livestock, this list ends as [B] and the caller's list
                                        // ends as [A, C].
                                        usedEffluentStockIds.Add(effluentStockId);
                                    }
                                }
                            }
                        }

                        // Les effluents stock qui ne sont plus utilisés
                        effluentStockIds.RemoveAll((item) => { return usedEffluentStockIds.Contains(item); });

                        // Reached only when every query succeeded; at this point the caller's list
                        // holds only the unused ids.
                        transactionScope.Complete();
                    }
                    catch (SqlException ex)
                    {
                        // Analyse le code Sql received et alimente l'objet businessResult correspondant : Exception générée pour stopper l'ajout d'un EffluentStock depuis DalEffluentStockService
                        new SqlDataExceptionHandler<Common.Fertilizing.EffluentStock.EffluentStock>().Analyze(ex, businessResult);
                        // Rethrown after the analysis, so the caller receives both the exception
                        // and the violations in businessResult, and the scope is disposed without
                        // Complete.
                        throw;
                    }
                    finally
                    {
                        // Runs on success and on failure, so the local connection is released even
                        // when the exception is rethrown.
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }
        /// <summary>
        /// Gérer la synchronisation EffluentStock
        /// </summary>
        public SyncEffluentStockRuleService SyncEffluentStockRuleService
        {
            // Created on the first read and reused by later reads on the same
            // EffluentStockRuleService instance.
            get
            {
                if (_syncEffluentStockRuleService == null)
                {
                    _syncEffluentStockRuleService = new SyncEffluentStockRuleService();
                }
                return _syncEffluentStockRuleService;
            }
        }
        /// <summary>
        /// Backing field of the property above; null until the first read.
        /// </summary>
        private SyncEffluentStockRuleService _syncEffluentStockRuleService;

        /// <summary>
        /// Permet de vérifier l'unicité de l'EffluentStock
        /// </summary>
        /// <param name="effluentStock">effluent stock</param>
        /// <param name="businessResult">businessResult parameters</param>
        public void CheckEffluentStockUnicity(Common.Fertilizing.EffluentStock.EffluentStock effluentStock, BusinessResult businessResult)
        {
            //Contrôles des paramètres
            ParameterHelper.CheckNullParameter(effluentStock, "effluentStock");

            // Instanciation d'un objet businessResult pour traiter la limite en tiers
            if (businessResult == null)
                businessResult = new BusinessResult();

            //Connexion ouverte avant la gestion des droits
            using (var connect = new Connect())
            {
                // Any SqlException raised by the rights lookup or either query is caught below and
                // turned into violations instead of propagating.
                try
                {
                    // Must be open before GetFunctions and both commands, which all run on this
                    // same connection.
                    connect.Open();

                    string sqlQueryGetThirdName = string.Empty;
                    string sqlQueryCheckUnicity = string.Empty;

                    string sqlThirdName = string.Empty;
                    // Stays empty unless the farm lookup below runs and finds a name, which
                    // decides which of the two messages is raised.
                    string farmName = string.Empty;

                    // The rights loaded here are checked only once, to decide whether the farm's
                    // third name may be shown in the message.
                    FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);

                    //Recuperation du tiers du l'exploitation
                    sqlQueryGetThirdName = @"   SELECT PV.Third.Name AS ThirdName  
                                            FROM PV.Third
                                                INNER JOIN PV.Farm 
                                                ON PV.Farm.FarmId = PV.Third.Id
                                            WHERE PV.Farm.FarmId = @FarmId 
                                            AND PV.Farm.DomainId = @DomainId;";

                    // Returns the Supply name of another stock with the same domain, fertilizer,
                    // farm and harvest year but a different Id, or an empty string when there is
                    // none; leaving out the stock's own Id lets an update of an existing record
                    // pass.
                    sqlQueryCheckUnicity = @"    IF EXISTS ( SELECT PV.EffluentStock.Id
                                                            FROM PV.EffluentStock
                                                            WHERE PV.EffluentStock.DomainId = @DomainId
                                                            AND PV.EffluentStock.FertilizerId = @FertilizerId
                                                            AND PV.EffluentStock.FarmId = @FarmId
                                                            AND PV.EffluentStock.HarvestYearId = @HarvestYearId
                                                            AND PV.EffluentStock.Id <> @Id)
                                                    SELECT (SELECT PV.Supply.Name
                                                            FROM PV.EffluentStock
                                                                INNER JOIN PV.Supply
                                                                ON PV.EffluentStock.FertilizerId = PV.Supply.Id
                                                            WHERE PV.EffluentStock.DomainId = @DomainId
                                                            AND PV.EffluentStock.FertilizerId = @FertilizerId
                                                            AND PV.EffluentStock.FarmId = @FarmId
                                                            AND PV.EffluentStock.HarvestYearId = @HarvestYearId
                                                            AND PV.EffluentStock.Id <> @Id)
                                                ELSE
                                                    SELECT '';";

                    // The farm name is read only when function "10229" is not of right type none
                    // and FarmId is set; otherwise farmName stays empty and the shorter message is
                    // used.
                    if (!FunctionManagerServerHelper.IsRightTypeNone(functionManager, "10229") &&
                        !GuidHelper.IsNullOrEmpty(effluentStock.FarmId))
                    {
                        // The query joins Third on its Id equal to the FarmId and filters by
                        // domain, giving the name used to identify the farm.
                        using (var command = connect.CreateSqlCommand(sqlQueryGetThirdName))
                        {
                            command.Parameters.Clear();

                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStock.FarmId));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            // ExecuteScalar gives null when no row matches; the null is then
                            // treated like an empty name.
                            farmName = (string)command.ExecuteScalar();
                        }
                    }

                    // Runs whatever the rights are, so unicity is always enforced and only the
                    // wording of the message depends on them.
                    using (var command = connect.CreateSqlCommand(sqlQueryCheckUnicity))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStock.FertilizerId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStock.FarmId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStock.HarvestYearId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStock.Id));

                        // Despite its name, sqlThirdName holds the Supply name of the conflicting
                        // fertilizer returned by the unicity query.
                        sqlThirdName = (string)command.ExecuteScalar();
                    }



                    // An empty or null result means no duplicate was found and nothing is
                    // recorded.
                    if (!StringHelper.IsNullOrEmpty(sqlThirdName))
                    {
                        if (!StringHelper.IsNullOrEmpty(farmName))
                        {
                            // Example: for a duplicate fertilizer "F" on a farm whose third is
                            // "T", the message gets the arguments ["F", "T"].
                            businessResult.EntitiesRef[effluentStock].PropertiesRef["FertilizerId"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity,
                                                                                                                        BusinessViolationLevel.Error,
                                                                                                                        "Core.Fertilizing.EffluentStock.Message.EffluentStockFarmUnicityError",
                                                                                                                        new[] { sqlThirdName,
                                                                                                                        farmName });
                        }
                        else
                        {
                            // Used when the farm name is unknown or not permitted, so the message
                            // gets only the fertilizer name.
                            businessResult.EntitiesRef[effluentStock].PropertiesRef["FertilizerId"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity,
                                                                                                                        BusinessViolationLevel.Error, "Core.Fertilizing.EffluentStock.Message.EffluentStockUnicityError",
                                                                                                                        new[] { sqlThirdName });
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Unlike CheckUsedEffluentStock, the exception is not rethrown, so the caller
                    // sees only the violations added by the analysis.
                    new SqlDataExceptionHandlerEffluentStock().Analyze(ex, effluentStock, businessResult);
                }
            }
        }

        /// <summary>
        /// Permet de réalisé les vérifications de la cohérence des engrais et de l'exploitation dans le EffluentStock
        /// </summary>
        /// <param name="effluentStock">effluentStock</param>
        /// <param name="businessResult">businessResult</param>
        public void CheckEffluentStockConsistency(Common.Fertilizing.EffluentStock.EffluentStock effluentStock, BusinessResult businessResult)
        {
            //Contrôles des paramètres
            ParameterHelper.CheckNullParameter(effluentStock, "effluentStock");

            // Instanciation d'un objet businessResult pour traiter la limite en tiers
            if (businessResult == null)
                businessResult = new BusinessResult();

            Connect connect = null;
            // The connection is opened and disposed inside this method and does not depend on any
            // caller's connection.
            using (connect = new Connect())
            {
                try
                {
                    connect.Open();
                    // Returns 1 when the fertilizer exists in the domain and either has no
                    // FarmGroupId or shares the farm's FarmGroupId, and 0 otherwise. Example:
                    // fertilizer group G1 and farm group G2 give 0. An unknown farm also gives 0
                    // unless the fertilizer's FarmGroupId is null.
                    var sqlQueryCheckManageable = @"  IF EXISTS ( SELECT PV.Fertilizer.FarmGroupId
                                                            FROM PV.Fertilizer
                                                            WHERE PV.Fertilizer.FertilizerId = @FertilizerId
                                                            AND ((PV.Fertilizer.FarmGroupId IS NULL) OR (PV.Fertilizer.FarmGroupId = (  SELECT TOP 1 PV.Farm.FarmGroupId  
                                                                                                                                        FROM PV.Farm
                                                                                                                                        WHERE PV.Farm.FarmId = @FarmId 
                                                                                                                                        AND PV.Farm.DomainId = @DomainId)))
                                                            AND PV.Fertilizer.DomainId = @DomainId)
                                                    SELECT 1
                                                ELSE
                                                    SELECT 0;";
                    // The scalar is always 0 or 1 here, which is why it is read as an int and
                    // compared to zero.
                    using (var command = connect.CreateSqlCommand(sqlQueryCheckManageable))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStock.FertilizerId));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStock.FarmId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // Exécution de la commande
                        var sqlResult = (int)command.ExecuteScalar();

                        // traitement des erreurs
                        if (sqlResult == 0)
                        {
                            // The same consistency message goes on FertilizerId and on FarmId so
                            // that both fields are flagged as errors together.
                            businessResult.EntitiesRef[effluentStock].PropertiesRef["FertilizerId"]
                            .Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error,
                            "Core.Fertilizing.EffluentStock.Message.EffluentStockFarmError");
                            businessResult.EntitiesRef[effluentStock].PropertiesRef["FarmId"]
                            .Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error,
                            "Core.Fertilizing.EffluentStock.Message.EffluentStockFarmError");
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // SQL errors are turned into violations and then swallowed, as in the unicity
                    // check.
                    new SqlDataExceptionHandlerEffluentStock().Analyze(ex, effluentStock, businessResult);
                }
            }
        }

        /// <summary>
        /// Permet de réalisé les vérifications de l'existence des stocks engrais dans l'exploitation
        /// </summary>
        /// <param name="effluentStock">stock engrais</param>
        /// <param name="connect">connexion BD</param>
        /// <param name="businessResult">businessResult</param>
        public bool? CheckEffluentStockExistence(Common.Fertilizing.EffluentStock.EffluentStock effluentStock, Connect connect, BusinessResult businessResult)
        {
            // Throws for a null stock before any connection is taken.
            ParameterHelper.CheckNullParameter(effluentStock, "effluentStock");
            if (businessResult == null)
                businessResult = new BusinessResult();

            Connect connectLocal = null;
            var query = string.Empty;

            // Unlike the unicity query this one does not exclude the stock's own Id, so a stock
            // already saved with the same fertilizer, farm and harvest year finds itself and gives
            // true.
            query = @"    IF EXISTS ( SELECT PV.EffluentStock.Id
                                                            FROM PV.EffluentStock
                                                            WHERE PV.EffluentStock.DomainId = @DomainId
                                                            AND PV.EffluentStock.FertilizerId = @FertilizerId
                                                            AND PV.EffluentStock.FarmId = @FarmId
                                                            AND PV.EffluentStock.HarvestYearId = @HarvestYearId)
                                                    SELECT 1
                                                ELSE
                                                    SELECT 0;";

            // Uses the caller's connection through DalHelper, released in the finally block
            // together with it.
            connectLocal = DalHelper.GetConnectLocal(connect);

            try
            {
                // Returning from inside the using still runs the finally block, so the local
                // connection is always released.
                using (var command = connectLocal.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStock.FertilizerId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStock.FarmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStock.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStock.Id));


                    // Exécution de la commande
                    var sqlResult = (int)command.ExecuteScalar();

                    // traitement des erreurs
                    if (sqlResult > 0)
                        return true;
                    else
                        return false;
                }
            }
            catch (SqlException ex)
            {
                // After the analysis, control falls through to the final return, so a null result
                // means the query failed with a SQL error.
                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, effluentStock, businessResult);
            }
            finally
            {
                // Disposal of connection
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Reached only from the catch path; callers must treat null as "unknown" rather than
            // as false.
            return null;
        }

        /// <summary>
        /// Permet de faire les contrôles nécessaires et de gérer les données liées au EffluentStock
        /// </summary>
        /// <param name="effluentStocks">Liste d'EffluentStock</param>
        /// <param name="businessResult">businessResult parameters</param>
        public void CheckLinkedData(Common.Fertilizing.EffluentStock.EffluentStockCollection effluentStocks, BusinessResult businessResult)
        {
            // Contrôle des paramètres
            ParameterHelper.CheckNullParameter(effluentStocks, "effluentStocks");

            // A fresh local instance is used here, separate from the lazily created property.
            SyncEffluentStockRuleService syncEffluentStockRuleService = new SyncEffluentStockRuleService();
            // Instancier le businessResult si besoin
            if (businessResult == null)
                businessResult = new BusinessResult();

            // An empty collection skips every check and leaves businessResult untouched.
            if (effluentStocks.Any())
            {
                #region Fertilizer
                // Each call takes a selector for the id to check, the message to raise, and the
                // table and column names to look in; checking runs in the order fertilizer, farm,
                // harvest year.
                syncEffluentStockRuleService.CheckExistingData(effluentStocks, (effluentStock) => effluentStock.FertilizerId, new SyncEffluentStockMessageParameters()
                {
                    MessageId = "Core.Fertilizing.EffluentStock.Message.FertiDeleted",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                }, "PV.Fertilizer", "FertilizerId", businessResult);
                #endregion

                #region Farm
                // The farm check runs only while no earlier failure has cleared IsSuccess, so at
                // most the first failing category is reported per call.
                if (businessResult.IsSuccess)
                {
                    syncEffluentStockRuleService.CheckExistingData(effluentStocks, (effluentStock) => effluentStock.FarmId, new SyncEffluentStockMessageParameters()
                    {
                        MessageId = "Core.Fertilizing.EffluentStock.Message.FarmDeleted",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    }, "PV.Farm", "FarmId", businessResult);

                }
                #endregion

                #region HarvestYear
                // Same gate as for the farm check: any earlier failure skips the harvest year
                // check.
                if (businessResult.IsSuccess)
                {
                    // The column here is "Id" rather than a named foreign key column, so the
                    // selected HarvestYearId values are looked up against that table's own Id.
                    syncEffluentStockRuleService.CheckExistingData(effluentStocks, (effluentStock) => effluentStock.HarvestYearId, new SyncEffluentStockMessageParameters()
                    {
                        MessageId = "Core.Fertilizing.EffluentStock.Message.HarvestYearDeleted",
                        ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                    }, "PV.HarvestYear", "Id", businessResult);
                }
                #endregion
            }


        }
    }
}

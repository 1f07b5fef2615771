/*
 * Reads and writes effluent stock rows in PV.EffluentStock with hand-written SQL. Quantities are
 * stored in a reference unit and converted to or from each fertilizer's own unit through
 * GetFertilizerUnitId and CommonUnitRuleDalService. Write methods open a transaction scope or data
 * access session and run one command per item or per id list. They report SqlExceptions into the
 * BusinessResult through SqlDataExceptionHandlerEffluentStock and commit only when no violation
 * was recorded. LoadEffluentStocks builds its query from the filter and enriches rows in normal
 * mode. GetCalculatedProduction feeds UpdateEstimatedProduction and
 * CompareCalculatedProductionToEstimatedProduction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    using EffluentStock = Lanlavik.PV.Common.Fertilizing.EffluentStock.EffluentStock;

    /// <summary>
    /// Data access for effluent stocks. Instance methods take an optional Connect and pair
    /// DalHelper.GetConnectLocal with DalHelper.DisposeConnectLocal, so the same code serves
    /// callers that pass an open connection and callers that pass none. The static update methods
    /// open their own DataAccessSession instead. Most methods accept a null BusinessResult and
    /// replace it with a local instance. Violations recorded in that case still steer the method's
    /// own commit decisions but never reach the caller.
    /// </summary>
    public class EffluentStockDalService : IEffluentStockDalService
    {
        /// <summary>
        /// Concept de synchronisation du stock d'effluent
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // Sync concept handed to SyncSqlQueryService.UseContextInQuery by the insert, update
            // and id-list delete commands. DeleteEffluentStocks also compares it with the current
            // sync context before running the used-stock check.
            get { return SyncConcept.EffluentStock; }
        }

        /// <summary>
        /// Méthode d'ajout de liste de stock d'effluent
        /// </summary>
        /// <param name="effluentStockFilter">Informations filtres de stock d'effluent</param>
        /// <param name="effluentStocks">Liste de stock d'effluent à ajouter</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        /// <param name="connect"><see cref="Connect"/> à utiliser.</param>
        /// <exceptions cref="ArgumentNullException">Paramètres null ou vides</exceptions>
        /// <exceptions cref="ArgumentException">Identifiant invalide</exceptions>
        public void AddEffluentStocks(EffluentStockFilter effluentStockFilter, EffluentStockCollection effluentStocks, Connect connect, BusinessResult businessResult)
        {
            // Both arguments are checked first; the filter is dereferenced on the next line, so it
            // must not be null.
            ParameterHelper.CheckNullParameter(effluentStocks, "effluentStocks");
            ParameterHelper.CheckNullParameter(effluentStockFilter, "effluentStockFilter");
            // SyncSqlQueryService receives whether the filter asks for the MaxDetail level, the
            // level under which loads behave as sync loads. The bitwise test is true only when
            // every bit of MaxDetail is set in FilterInfoLevels.
            SyncSqlQueryService.CheckSyncNullParameter((effluentStockFilter.FilterInfoLevels & FilterInfoLevels.MaxDetail) == FilterInfoLevels.MaxDetail);
            // A null result is replaced so that the HasViolations checks below keep working;
            // violations recorded in that local instance are then not visible to the caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            string query = string.Empty;
            SqlCommand sqlCommand;
            System.Transactions.TransactionScope scope;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;
            // Holders for the current item's quantities after conversion to the reference unit,
            // which is the form stored in the table and the form LoadEffluentStocks divides by the
            // unit conversion factor when reading.
            decimal estimatedProduction = 0;
            decimal calculatedProduction = 0;
            decimal previousHarvestYearStock = 0;
            decimal? endingStock = 0;
            decimal? importedQuantity = 0;
            decimal? exportedQuantity = 0;
            // The scope option is chosen by DalHelper from the passed connection. Nothing is
            // committed unless scope.Complete is reached after the loop, which requires the whole
            // batch to finish without a violation.
            using (scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // One parameterised INSERT text is reused for every item. All values come from
                // parameters, and @DomainId comes from SqlQueryService.CreateDomainIdParameter
                // rather than from the item itself.
                query = @"   INSERT INTO PV.EffluentStock (   PV.EffluentStock.Id
                                                                              , PV.EffluentStock.HarvestYearId
                                                                              , PV.EffluentStock.FertilizerId
                                                                              , PV.EffluentStock.FarmId
                                                                              , PV.EffluentStock.Treatment
                                                                              , PV.EffluentStock.EstimatedProduction
                                                                              , PV.EffluentStock.CalculatedProduction
                                                                              , PV.EffluentStock.PreviousHarvestYearStock
                                                                              , PV.EffluentStock.EndingStock
                                                                              , PV.EffluentStock.ImportedQuantity
                                                                              , PV.EffluentStock.ExportedQuantity
                                                                              , PV.EffluentStock.IsPreviousStockModified
                                                                              , PV.EffluentStock.FertilizerProductionKindId
                                                                              , PV.AverageLivestock.DomainId) 
                                                    VALUES (@Id
                                                            , @HarvestYearId
                                                            , @FertilizerId
                                                            , @FarmId
                                                            , @Treatment
                                                            , @EstimatedProduction
                                                            , @CalculatedProduction
                                                            , @PreviousHarvestYearStock
                                                            , @EndingStock
                                                            , @ImportedQuantity
                                                            , @ExportedQuantity
                                                            , @IsPreviousStockModified
                                                            , @FertilizerProductionKindId
                                                            , @DomainId);";

                try
                {
                    // Items are inserted in collection order, one command each; null entries are
                    // skipped silently without adding a violation.
                    foreach (EffluentStock effluentStockItem in effluentStocks)
                    {
                        if (effluentStockItem != null)
                        {
                            try
                            {
                                //Conversion of Quantity
                                var fertilizerUnitId = GetFertilizerUnitId(effluentStockItem.FertilizerId, connectLocal, businessResult);
                                // The fertilizer's unit and the conversion table are looked up
                                // again for every item, each through its own query on the local
                                // connection.
                                var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.FertilizerStock, connectLocal, businessResult);
                                // Conversion runs only when no violation exists yet and a unit id
                                // was found. GetFertilizerUnitId returns Guid.Empty when the
                                // fertilizer has no Supply row, and null after a SqlException it
                                // has already reported.
                                if (!businessResult.HasViolations() && !fertilizerUnitId.IsNullOrEmpty())
                                {
                                    // The three non-nullable quantities fall back to 0 when the
                                    // conversion yields null. The ending stock, imported and
                                    // exported quantities keep a null result as null.
                                    estimatedProduction = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.EstimatedProduction, unitConversions).GetValueOrDefault();
                                    calculatedProduction = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.CalculatedProduction, unitConversions).GetValueOrDefault();
                                    previousHarvestYearStock = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.PreviousHarvestYearStock, unitConversions).GetValueOrDefault();
                                    endingStock = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.EndingStock, unitConversions);
                                    importedQuantity = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.ImportedQuantity, unitConversions);
                                    exportedQuantity = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.ExportedQuantity, unitConversions);
                                }

                                // A fresh command is built from the shared query text for each
                                // item and disposed right after execution, so parameters never
                                // leak between items.
                                using (sqlCommand = connectLocal.CreateSqlCommand(query))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockItem.Id));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStockItem.HarvestYearId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStockItem.FertilizerId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStockItem.FarmId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Treatment", effluentStockItem.Treatment));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EstimatedProduction", estimatedProduction));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CalculatedProduction", calculatedProduction));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousHarvestYearStock", previousHarvestYearStock));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@EndingStock", endingStock));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ImportedQuantity", importedQuantity));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ExportedQuantity", exportedQuantity));
                                    // The modified flag is written as a small integer, the same
                                    // form LoadEffluentStocks reads back with
                                    // GetSmallIntFromDataReader.
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPreviousStockModified", effluentStockItem.IsPreviousHarvestYearStockModified));

                                    // A FertilizerProduction of 0 is stored as NULL in
                                    // FertilizerProductionKindId; any other enum member is stored
                                    // as its integer value, for example a member with value 2 is
                                    // written as 2.
                                    if (effluentStockItem.FertilizerProduction != 0)
                                    {
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertilizerProductionKindId", (int)effluentStockItem.FertilizerProduction));
                                    }
                                    else
                                    {
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FertilizerProductionKindId", null));
                                    }

                                    // The sync context for this concept is attached to the command
                                    // just before it runs, the same step the update and id-list
                                    // delete paths take.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                    sqlCommand.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException ex)
                            {
                                // The first SQL failure is translated into violations for the
                                // failing item and the loop stops, so later items are never tried.
                                // Because a violation now exists, the scope is not completed and
                                // items already inserted in this call are not committed.
                                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, effluentStockItem, businessResult);
                                break;
                            }
                        }
                    }
                    // The result may be the caller's own object, so a violation already present on
                    // entry also prevents the commit even when every insert succeeded.
                    if (!businessResult.HasViolations())
                    {
                        scope.Complete();
                    }
                }

                finally
                {
                    // The local connection is handed back to DalHelper together with the caller's
                    // connection, pairing the GetConnectLocal call made inside the scope.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Méthode de récupération de liste de stock d'effluents
        /// </summary>
        /// <param name="effluentStockFilter">Informations filtres de stock d'effluent</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        /// <param name="connect"><see cref="Connect"/> à utiliser</param>
        /// <exceptions cref="ArgumentNullException">Paramètres null ou vides</exceptions>
        /// <exceptions cref="ArgumentException">Identifiant invalide</exceptions>
        public EffluentStockCollection LoadEffluentStocks(EffluentStockFilter effluentStockFilter, Guid? fertilizerId, Connect connect, BusinessResult businessResult)
        {
            // Builds one SQL batch from the filter and reads it into a collection. A set
            // fertilizerId narrows every WHERE part. In normal mode quantities are divided by the
            // unit conversion factor and each row is enriched with nitrogen, on-farm production
            // and surface. In MaxDetail mode only domain and farm groups filter the query, rows
            // are not enriched, and the last id read goes to SyncSqlQueryService. Returns null
            // after a threshold, too-many-items or SQL violation.
            ParameterHelper.CheckNullParameter(effluentStockFilter, "effluentStockFilter");
            SyncSqlQueryService.CheckSyncNullParameter((effluentStockFilter.FilterInfoLevels & FilterInfoLevels.MaxDetail) == FilterInfoLevels.MaxDetail);
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            EffluentStockCollection effluentStocks = null;
            EffluentStock effluentStock;
            string filterPartOfQuery = string.Empty;
            string queryNTotalManageOfFertilizer = string.Empty;
            string queryIsProducedInFarm = string.Empty;
            string queryFarmSurface = string.Empty;

            SqlCommand sqlCommand;
            SqlDataReader reader;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;
            decimal conversionValueOfFertilizerUnit = 0;
            // Surface per farm id, filled during enrichment so that a farm with several stocks has
            // its surface queried only once per load.
            Dictionary<Guid, decimal> farmSurfaces = new Dictionary<Guid, decimal>();
            decimal farmSurface = 0;
            // Row limit read from ThresholdService; it stays 0 when neither MaxDetail nor
            // RespectThreshold asks for it.
            int thresholdValue = 0;

            #region Constitution de la requête
            // Read once before the loop; when the action is Remove, only the Id of each row is
            // filled and every other column is skipped.
            var syncAction = SyncSqlQueryService.GetSyncAction();

            //cumul de quantité import et export de bon d'épandages engrais correspond à l'import et export de l'effluent
            filterPartOfQuery = "";

            // With delivery-note data requested, two table variables are filled first. Exported
            // totals sum the notes where the stock's farm is the producer, and imported totals sum
            // those where it is the receiver. Both are matched on domain, fertilizer and harvest
            // year and grouped by stock id. They repeat the main filters so only stocks that can
            // appear in the result are aggregated.
            if (effluentStockFilter.WithFertilizerDeliveryNoteData)
            {
                filterPartOfQuery += @" DECLARE @TableQuantityExportFertilizer TABLE (EffluentId uniqueidentifier, ExportQuantity decimal(18,7)) 
                                              INSERT INTO @TableQuantityExportFertilizer (EffluentId, ExportQuantity) 
                                              (
                                                SELECT
                                                    PV.EffluentStock.Id AS EffluentId
                                                    , SUM(F_Producer.Quantity) as ExportQuantity
                                                FROM
                                                    PV.EffluentStock
                                                    INNER JOIN PV.FertilizerDeliveryNote AS F_Producer  
                                                        ON (F_Producer.DomainId = PV.EffluentStock.DomainId
                                                        AND F_Producer.FertilizerId = PV.EffluentStock.FertilizerId
                                                        AND F_Producer.ProducerId = PV.EffluentStock.FarmId
                                                        AND F_Producer.HarvestYearId = PV.EffluentStock.HarvestYearId)
                                                WHERE
                                                    PV.EffluentStock.DomainId = @DomainId ";
                // Same filter rules as the main WHERE clause further down: an optional fertilizer,
                // a harvest year matched exactly or required to be NULL, and a farm list matched
                // with IN or required to be NULL.
                if (!fertilizerId.IsNullOrEmpty())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.FertilizerId = @FertilizerId";
                }
                if (!effluentStockFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.HarvestYearId = @HarvestYearId";
                }
                else
                {
                    // Without a harvest year in the filter, only stocks whose HarvestYearId is
                    // NULL qualify, not stocks of every year.
                    filterPartOfQuery += @" AND PV.EffluentStock.HarvestYearId IS NULL";
                }
                if (effluentStockFilter.DefaultFilterSettings.FarmIds != null && effluentStockFilter.DefaultFilterSettings.FarmIds.Any())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.FarmId IN (SELECT Id FROM @FarmIds) ";
                }
                else
                {
                    // A null or empty farm list selects stocks that have no farm, rather than
                    // stocks of all farms.
                    filterPartOfQuery += @" AND PV.EffluentStock.FarmId IS NULL";
                }
                filterPartOfQuery += @" 
                        GROUP BY PV.EffluentStock.Id) ";

                // Import side of the same calculation; the only difference from the export table
                // is the join on ReceiverId instead of ProducerId.
                filterPartOfQuery += @"DECLARE @TableQuantityImportFertilizer TABLE (EffluentId uniqueidentifier, ImportQuantity decimal(18,7)) 
                                            INSERT INTO @TableQuantityImportFertilizer (EffluentId, ImportQuantity) 
                                            (
                                                SELECT
                                                    PV.EffluentStock.Id AS EffluentId
                                                    , SUM(F_Receiver.Quantity) as ImportQuantity
                                                FROM
                                                    PV.EffluentStock
                                                    INNER JOIN PV.FertilizerDeliveryNote AS F_Receiver
                                                        ON (F_Receiver.DomainId = PV.EffluentStock.DomainId
                                                        AND F_Receiver.FertilizerId = PV.EffluentStock.FertilizerId
                                                        AND F_Receiver.ReceiverId = PV.EffluentStock.FarmId
                                                        AND F_Receiver.HarvestYearId = PV.EffluentStock.HarvestYearId)
                                                WHERE
                                                    PV.EffluentStock.DomainId = @DomainId ";
                if (!fertilizerId.IsNullOrEmpty())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.FertilizerId = @FertilizerId";
                }
                if (!effluentStockFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.HarvestYearId = @HarvestYearId";
                }
                else
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.HarvestYearId IS NULL";
                }
                if (effluentStockFilter.DefaultFilterSettings.FarmIds != null && effluentStockFilter.DefaultFilterSettings.FarmIds.Any())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.FarmId IN (SELECT Id FROM @FarmIds) ";
                }
                else
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.FarmId IS NULL";
                }
                filterPartOfQuery += @" 
                        GROUP BY PV.EffluentStock.Id) ";
            }

            // Clause Select
            filterPartOfQuery += @"    @SELECT  PV.EffluentStock.Id AS Id
                                                    , PV.EffluentStock.HarvestYearId AS HarvestYearId
                                                    , PV.EffluentStock.FertilizerId AS FertilizerId
                                                    , PV.EffluentStock.FarmId AS FarmId
                                                    , PV.EffluentStock.Treatment AS Treatment
                                                    , PV.EffluentStock.EstimatedProduction AS EstimatedProduction
                                                    , PV.EffluentStock.CalculatedProduction AS CalculatedProduction
                                                    , PV.EffluentStock.PreviousHarvestYearStock AS PreviousHarvestYearStock
                                                    , PV.EffluentStock.EndingStock AS EndingStock
                                                    , PV.EffluentStock.ImportedQuantity AS ImportedQuantity
                                                    , PV.EffluentStock.ExportedQuantity AS ExportedQuantity
                                                    , PV.EffluentStock.IsPreviousStockModified AS IsPreviousStockModified
                                                    , PV.EffluentStock.FertilizerProductionKindId AS FertilizerProductionKindId
                                                    , PV.Unit.Conversion AS ConversionValue";

            // The delivery-note totals are added as columns only when the two table variables were
            // declared above, since the batch cannot reference undeclared table variables.
            if (effluentStockFilter.WithFertilizerDeliveryNoteData)
            {
                filterPartOfQuery +=
                                  @"       , TableQuantityExportFertilizerTemp.ExportQuantity AS FertilizerDeliveryNoteExportQuantity
                                                    , TableQuantityImportFertilizerTemp.ImportQuantity AS FertilizerDeliveryNoteImportQuantity ";
            }

            // @SELECT, @FROM and @WHERE are markers, not T-SQL keywords; the text goes through
            // SqlQueryService.CompleteQuery with the table name and key column before it runs. The
            // inner joins to Supply and Unit drop stocks whose fertilizer lacks a supply or unit
            // row, and supply the ConversionValue used to scale every quantity.
            filterPartOfQuery += @"       @FROM PV.EffluentStock
                                                INNER JOIN PV.Supply 
                                                ON PV.EffluentStock.FertilizerId = PV.Supply.Id
                                                INNER JOIN PV.Unit
                                                ON PV.Supply.UnitId = PV.Unit.Id ";

            if (effluentStockFilter.WithFertilizerDeliveryNoteData)
            {
                // Left joins keep stocks that have no delivery notes; their totals come back as
                // NULL and are read as 0 further down.
                filterPartOfQuery += @"   LEFT OUTER JOIN @TableQuantityImportFertilizer TableQuantityImportFertilizerTemp ON (TableQuantityImportFertilizerTemp.EffluentId = PV.EffluentStock.Id)
                                                LEFT OUTER JOIN @TableQuantityExportFertilizer TableQuantityExportFertilizerTemp ON(TableQuantityExportFertilizerTemp.EffluentId = PV.EffluentStock.Id) ";
            }

            // Normal mode: the WHERE clause mirrors the table-variable filters. Its parameters are
            // added later under the very same conditions, so every parameter the text references
            // exists on the command.
            if (effluentStockFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.MaxDetail)
            {
                filterPartOfQuery += @" @WHERE PV.EffluentStock.DomainId = @DomainId ";
                if (!fertilizerId.IsNullOrEmpty())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.FertilizerId = @FertilizerId";
                }
                if (!effluentStockFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.HarvestYearId = @HarvestYearId";
                }
                else
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.HarvestYearId IS NULL";
                }
                if (effluentStockFilter.DefaultFilterSettings.FarmIds != null && effluentStockFilter.DefaultFilterSettings.FarmIds.Any())
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.FarmId IN (SELECT Id FROM @FarmIds) ";
                }
                else
                {
                    filterPartOfQuery += @" AND PV.EffluentStock.FarmId IS NULL";
                }
            }
            else
            {
                // MaxDetail mode: stocks are limited to farms present in PV.Farm for the same
                // domain, optionally narrowed to the given farm groups. The fertilizer, year and
                // farm filters do not apply here.
                filterPartOfQuery += @" INNER JOIN PV.Farm ON PV.EffluentStock.FarmId = PV.Farm.FarmId AND PV.EffluentStock.DomainId = PV.Farm.DomainId
                                                  @WHERE PV.EffluentStock.DomainId = @DomainId ";
                if (effluentStockFilter.SyncFilter != null && effluentStockFilter.SyncFilter.FarmGroupIds != null && effluentStockFilter.SyncFilter.FarmGroupIds.Any())
                {
                    filterPartOfQuery += @" AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
                }
            }
            filterPartOfQuery += @";";
            // The three enrichment queries are prepared only in normal mode, the only mode in
            // which the enrichment loop runs.
            if (effluentStockFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.MaxDetail)
            {
                // Manageable nitrogen sent to this fertilizer: per livestock line, NManageable (or
                // N when NULL) times Quantity over 12, times BuildingPresence, times Distribution
                // over 100, summed. Example: N 100, Quantity 24, BuildingPresence 6, Distribution
                // 50 gives 100*24/12 = 200, then 200*6 = 1200, then 1200*50/100 = 600.
                queryNTotalManageOfFertilizer = @"  SELECT SUM((((ISNULL(PV.AverageLivestock.NManageable, PV.AverageLivestock.N) * PV.AverageLivestock.Quantity / 12) * PV.AverageLivestock.BuildingPresence) * PV.AverageLivestock_Fertilizer.Distribution) / 100) AS Result
                                                FROM PV.AverageLivestock
                                                INNER JOIN PV.AverageLivestock_Fertilizer
                                                ON PV.AverageLivestock.Id = PV.AverageLivestock_Fertilizer.AverageLivestockId
                                                WHERE PV.AverageLivestock_Fertilizer.FertilizerId = @FertilizerId
                                                AND PV.AverageLivestock.FarmId = @FarmId
                                                AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                                AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId
                                                AND PV.AverageLivestock.DomainId = @DomainId;";

                // Sum of plot surfaces for the farm, year and plot kind, leaving out plots whose
                // referential crop has the excluded code. Plots with no crop or no referential
                // crop stay in, because the IS NULL test keeps them.
                queryFarmSurface = @"  
SELECT SUM(PV.Plot.Surface) AS Surface
FROM PV.Plot
    LEFT OUTER JOIN PV.Crop as Crop ON Crop.CropId = PV.Plot.CropId
    LEFT OUTER JOIN PV.Crop as ReferentialCrop ON Crop.NationalCropId = ReferentialCrop.CropId
WHERE PV.Plot.DomainId = @DomainId
    AND PV.Plot.FarmId = @FarmId
    AND PV.Plot.HarvestYearId = @HarvestYearId
    AND PV.Plot.PVPlotKindId = @PVPlotKindId
    AND (ReferentialCrop.CodeRN IS NULL OR ReferentialCrop.CodeRN <> @CodeRNtoExclude);";
                
                // Yields 1 when at least one livestock line of the farm and year feeds this
                // fertilizer, otherwise 0; the value ends up in IsProducedInFarm.
                queryIsProducedInFarm = @"   IF EXISTS ( SELECT  PV.AverageLivestock_Fertilizer.FertilizerId
                                                                    FROM PV.AverageLivestock_Fertilizer
                                                                        INNER JOIN PV.AverageLivestock
                                                                        ON PV.AverageLivestock_Fertilizer.AverageLivestockId = PV.AverageLivestock.Id
                                                                    WHERE PV.AverageLivestock_Fertilizer.FertilizerId = @FertilizerId
                                                                    AND PV.AverageLivestock.FarmId = @FarmId
                                                                    AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                                                    AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId
                                                                    AND PV.AverageLivestock.DomainId = @DomainId)
                                                                SELECT 1 AS Result
                                                            ELSE
                                                                SELECT 0 AS Result;";
            }
            #endregion

            try
            {
                // Obtained inside the try so that the finally releases it on every path, including
                // the early null return after a threshold violation.
                connectLocal = DalHelper.GetConnectLocal(connect);
                using (sqlCommand = connectLocal.CreateSqlCommand(filterPartOfQuery))
                {
                    // The threshold is needed in MaxDetail mode, where it is handed to
                    // SaveLastEntityId, and whenever the filter asks to respect it. Violations
                    // from that lookup are merged into the caller's result and stop the load with
                    // null before any query runs.
                    if ((effluentStockFilter.FilterInfoLevels & FilterInfoLevels.MaxDetail) == FilterInfoLevels.MaxDetail || (effluentStockFilter != null && effluentStockFilter.RespectThreshold))
                    {
                        var threslHoldBusinessResult = new BusinessResult();
                        thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.EffluentStock, connectLocal, threslHoldBusinessResult);
                        businessResult.Merge(threslHoldBusinessResult);
                        if (businessResult.HasViolations())
                        {
                            return null;
                        }
                    }

                    // Parameters are added under the same conditions that put their references
                    // into the text, so each referenced parameter is present exactly when needed.
                    sqlCommand.Parameters.Clear();

                    // dans le mode détail pas de filtre
                    if (effluentStockFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.MaxDetail)
                    {
                        if (!fertilizerId.IsNullOrEmpty())
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizerId.Value));
                        }

                        if (effluentStockFilter.DefaultFilterSettings.FarmIds != null && effluentStockFilter.DefaultFilterSettings.FarmIds.Any())
                        {
                            // The farm list travels as a table-valued parameter, read in the SQL
                            // as SELECT Id FROM @FarmIds.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", effluentStockFilter.DefaultFilterSettings.FarmIds));
                        }

                        if (!effluentStockFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStockFilter.DefaultFilterSettings.HarvestYearId));
                        }
                    }
                    else
                    {
                        if (effluentStockFilter.SyncFilter != null && effluentStockFilter.SyncFilter.FarmGroupIds != null && effluentStockFilter.SyncFilter.FarmGroupIds.Any())
                        {
                            // The farm group list uses the same table-valued form, read as SELECT
                            // Id FROM @FarmGroupIds.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", effluentStockFilter.SyncFilter.FarmGroupIds));
                        }
                    }
                    // The domain parameter is needed in both modes, in the main query and in the
                    // delivery-note table variables.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // Called once all parameters are set and before ExecuteReader, with the table
                    // and key column that the markers in the text refer to.
                    SqlQueryService.CompleteQuery(sqlCommand, "PV.EffluentStock", "Id");

                    // The collection is created only at this point, so a threshold violation
                    // before it returns null rather than an empty collection.
                    effluentStocks = new EffluentStockCollection();
                    using (reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            effluentStock = new EffluentStock();

                            // A row is kept in MaxDetail mode, or in normal mode when the
                            // threshold is not respected or the collection so far holds no more
                            // items than the threshold. Count is read before this row is added.
                            // With a threshold of 2, rows seen at counts 0, 1 and 2 are kept, and
                            // the fourth row fails the test.
                            if ((effluentStockFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.MaxDetail && ((effluentStockFilter == null || !effluentStockFilter.RespectThreshold) || effluentStocks.Count <= thresholdValue)) || (effluentStockFilter.FilterInfoLevels & FilterInfoLevels.MaxDetail) == FilterInfoLevels.MaxDetail)
                            {
                                // The id is always read through the sync service, so rows under a
                                // Remove action still carry their key.
                                effluentStock.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                                if (syncAction != SyncAction.Remove)
                                {
                                    effluentStock.HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                                    effluentStock.FertilizerId = SqlQueryService.GetGuidFromDataReader(reader, "FertilizerId");
                                    effluentStock.FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                                    effluentStock.Treatment = SqlQueryService.GetDecimalFromDataReader(reader, "Treatment");

                                    effluentStock.IsPreviousHarvestYearStockModified = SqlQueryService.GetSmallIntFromDataReader(reader, "IsPreviousStockModified");
                                    // The nullable integer is turned into text and parsed as a
                                    // FertilizerProductionKind; the write paths store NULL when
                                    // the enum value is 0.
                                    effluentStock.FertilizerProduction = SqlQueryService.GetNullableIntFromDataReader(reader, "FertilizerProductionKindId").ToString().EnumValueOf<FertilizerProductionKind>();
                                    // Stored values are in the reference unit; dividing by the
                                    // unit's conversion factor gives the fertilizer's own unit, so
                                    // 1500 stored with a factor of 1000 reads as 1.5. With a
                                    // factor of 0 or less, no quantity is assigned, which also
                                    // avoids a division by zero.
                                    conversionValueOfFertilizerUnit = SqlQueryService.GetDecimalFromDataReader(reader, "ConversionValue");
                                    if (conversionValueOfFertilizerUnit > 0)
                                    {
                                        effluentStock.EstimatedProduction = SqlQueryService.GetDecimalFromDataReader(reader, "EstimatedProduction") / conversionValueOfFertilizerUnit;
                                        effluentStock.CalculatedProduction = SqlQueryService.GetDecimalFromDataReader(reader, "CalculatedProduction") / conversionValueOfFertilizerUnit;
                                        effluentStock.PreviousHarvestYearStock = SqlQueryService.GetDecimalFromDataReader(reader, "PreviousHarvestYearStock") / conversionValueOfFertilizerUnit;
                                        // A NULL ending stock, imported or exported quantity is
                                        // read as 0 before the division.
                                        effluentStock.EndingStock = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "EndingStock", 0) / conversionValueOfFertilizerUnit;
                                        effluentStock.ImportedQuantity = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "ImportedQuantity", 0) / conversionValueOfFertilizerUnit;
                                        effluentStock.ExportedQuantity = SqlQueryService.GetDecimalFromDataReaderOrDefault(reader, "ExportedQuantity", 0) / conversionValueOfFertilizerUnit;

                                        if (effluentStockFilter.WithFertilizerDeliveryNoteData)
                                        {
                                            // Delivery-note totals are divided by the same factor
                                            // and rounded to one decimal: 1234 with a factor of
                                            // 1000 gives 1.234, kept as 1.2. A NULL total, meaning
                                            // no matching note, gives 0. Each column is read from
                                            // the reader twice in these expressions.
                                            effluentStock.FertilizerDeliveryNoteExportQuantity = (SqlQueryService.GetNullableDecimalFromDataReader(reader, "FertilizerDeliveryNoteExportQuantity") == null) ? 0 : System.Math.Round(SqlQueryService.GetNullableDecimalFromDataReader(reader, "FertilizerDeliveryNoteExportQuantity").Value / conversionValueOfFertilizerUnit, 1);
                                            effluentStock.FertilizerDeliveryNoteImportQuantity = (SqlQueryService.GetNullableDecimalFromDataReader(reader, "FertilizerDeliveryNoteImportQuantity") == null) ? 0 : System.Math.Round(SqlQueryService.GetNullableDecimalFromDataReader(reader, "FertilizerDeliveryNoteImportQuantity").Value / conversionValueOfFertilizerUnit, 1);
                                        }
                                    }
                                    
                                }
                                effluentStocks.Add(effluentStock);
                            }
                            else
                            {
                                if (effluentStockFilter.FilterInfoLevels == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.MaxDetail)
                                {
                                    break;
                                }

                                // Too many rows: the partial collection is dropped and a critical
                                // HasTooManyItems violation is recorded, so the caller receives
                                // null.
                                effluentStocks = null;
                                businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Critical);
                                break;
                            }
                        }
                        // In MaxDetail mode, the collection and the threshold are handed to the
                        // sync service along with a selector for each item's Id. This happens
                        // after the loop but still inside the reader's using block.
                        if ((effluentStockFilter.FilterInfoLevels & FilterInfoLevels.MaxDetail) == FilterInfoLevels.MaxDetail)
                        {
                            SyncSqlQueryService.SaveLastEntityId<EffluentStock, Guid>(effluentStocks, item => item.Id, thresholdValue);
                        }
                    }
                }

                // Enrichment runs only in normal mode and only when the load kept its collection.
                // It issues up to three queries per stock on the same local connection.
                if (effluentStocks != null && effluentStockFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.MaxDetail)
                {
                    //maj N total, N Total Valorisable, la surface agricole, si l'engrais est produit sur l'exploitation,
                    foreach (var effluentStockItem in effluentStocks)
                    {
                        using (sqlCommand = connectLocal.CreateSqlCommand(queryNTotalManageOfFertilizer))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStockItem.FertilizerId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStockItem.FarmId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStockItem.HarvestYearId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (reader = sqlCommand.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    // N stays null when no livestock line matches, since SUM over
                                    // no rows returns NULL.
                                    effluentStockItem.N = SqlQueryService.GetNullableDecimalFromDataReader(reader, "Result");
                                }
                            }
                        }

                        using (sqlCommand = connectLocal.CreateSqlCommand(queryIsProducedInFarm))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStockItem.FertilizerId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStockItem.FarmId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStockItem.HarvestYearId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (reader = sqlCommand.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    // The 0 or 1 from the IF EXISTS query is converted to a short
                                    // with the invariant culture.
                                    effluentStockItem.IsProducedInFarm = Convert.ToInt16(SqlQueryService.GetIntFromDataReader(reader, "Result"), System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }

                        // The cache is keyed by farm id, so each farm's surface is queried only on
                        // its first stock in this load.
                        if (!farmSurfaces.ContainsKey(effluentStockItem.FarmId))
                        {
                            using (sqlCommand = connectLocal.CreateSqlCommand(queryFarmSurface))
                            {
                                sqlCommand.Parameters.Clear();
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStockItem.FarmId));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStockItem.HarvestYearId));
                                // Only plots of the utilized agricultural area kind are summed,
                                // and referential crops carrying the code passed as
                                // @CodeRNtoExclude are left out.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Common.Parcels.Plot.PVPlotKinds.UtilizedAgriculturalArea));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeRNtoExclude", "001", false));
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                using (reader = sqlCommand.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        // The summed surface is divided by 10000, so 25000 becomes
                                        // 2.5. A NULL sum, when no plot matches, gives 0.
                                        farmSurface = (SqlQueryService.GetNullableDecimalFromDataReader(reader, "Surface") ?? 0) / 10000;
                                    }
                                }
                            }
                            farmSurfaces.Add(effluentStockItem.FarmId, farmSurface);
                        }
                        effluentStockItem.Surface = farmSurfaces[effluentStockItem.FarmId];
                    }
                }

                // Returns the enriched collection, null after a threshold or too-many-items
                // violation, or an empty collection when no row matched.
                return effluentStocks;
            }
            catch (SqlException ex)
            {
                // A SQL failure in the main load or in any enrichment query is reported through
                // the handler and yields null, never a partially enriched collection.
                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }


        /// <summary>
        /// Méthode de mise à jour de liste de stock d'effluents
        /// </summary>
        /// <param name="effluentStockFilter">Informations filtres de stock d'effluent</param>
        /// <param name="effluentStocks">Liste de stock d'effluents à mettre à jour</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        /// <exceptions cref="ArgumentNullException">Paramètres null ou vides</exceptions>
        /// <exceptions cref="ArgumentException">Identifiant invalide</exceptions>
        public void UpdateEffluentStocks(EffluentStockFilter effluentStockFilter, EffluentStockCollection effluentStocks, BusinessResult businessResult)
        {
            // Updates each non-null item by Id within the current domain. Unlike the other write
            // methods, it takes no connection. It opens its own Connect inside a RequiresNew
            // scope, so its changes commit or roll back independently of any surrounding
            // transaction.
            ParameterHelper.CheckNullParameter(effluentStocks, "effluentStocks");
            ParameterHelper.CheckNullParameter(effluentStockFilter, "effluentStockFilter");
            SyncSqlQueryService.CheckSyncNullParameter((effluentStockFilter.FilterInfoLevels & FilterInfoLevels.MaxDetail) == FilterInfoLevels.MaxDetail);
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            decimal estimatedProduction = 0;
            decimal calculatedProduction = 0;
            decimal previousHarvestYearStock = 0;
            decimal? endingStock = null;
            decimal? importedQuantity = 0;
            decimal? exportedQuantity = 0;

            using (System.Transactions.TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect())
                {
                    connect.Open();

                    // The conversion table is fetched once for the whole batch before the loop,
                    // whereas the insert path fetches it again for every item.
                    var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.FertilizerStock, connect, businessResult);

                    string queryStock = @"  UPDATE PV.EffluentStock 
                                                    SET PV.EffluentStock.HarvestYearId = @HarvestYearId
                                                        , PV.EffluentStock.FertilizerId = @FertilizerId
                                                        , PV.EffluentStock.FarmId = @FarmId
                                                        , PV.EffluentStock.Treatment = @Treatment
                                                        , PV.EffluentStock.EstimatedProduction = @EstimatedProduction
                                                        , PV.EffluentStock.CalculatedProduction = @CalculatedProduction
                                                        , PV.EffluentStock.PreviousHarvestYearStock = @PreviousHarvestYearStock
                                                        , PV.EffluentStock.EndingStock = @EndingStock
                                                        , PV.EffluentStock.ImportedQuantity = @ImportedQuantity
                                                        , PV.EffluentStock.ExportedQuantity = @ExportedQuantity
                                                        , PV.EffluentStock.IsPreviousStockModified = @IsPreviousStockModified
                                                        , PV.EffluentStock.FertilizerProductionKindId = @FertilizerProductionKindId
                                                    WHERE PV.EffluentStock.DomainId = @DomainId
                                                    AND PV.EffluentStock.Id = @Id;";

                    foreach (EffluentStock effluentStockItem in effluentStocks)
                    {
                        if (effluentStockItem != null)
                        {
                            try
                            {
                                var fertilizerUnitId = GetFertilizerUnitId(effluentStockItem.FertilizerId, connect, businessResult);
                                // Same guard as the insert path: conversion happens only with a
                                // known unit and while the shared result has no violation.
                                if (!businessResult.HasViolations() && !fertilizerUnitId.IsNullOrEmpty())
                                {
                                    estimatedProduction = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.EstimatedProduction, unitConversions).GetValueOrDefault();
                                    calculatedProduction = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.CalculatedProduction, unitConversions).GetValueOrDefault();
                                    previousHarvestYearStock = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.PreviousHarvestYearStock, unitConversions).GetValueOrDefault();
                                    endingStock = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.EndingStock, unitConversions);
                                    importedQuantity = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.ImportedQuantity, unitConversions);
                                    exportedQuantity = CommonUnitRuleDalService.ConvertToReferenceUnit(fertilizerUnitId.Value, effluentStockItem.ExportedQuantity, unitConversions);
                                }
                                using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryStock))
                                {
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockItem.Id));

                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStockItem.HarvestYearId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStockItem.FertilizerId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStockItem.FarmId));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Treatment", effluentStockItem.Treatment));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EstimatedProduction", estimatedProduction));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CalculatedProduction", calculatedProduction));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousHarvestYearStock", previousHarvestYearStock));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EndingStock", endingStock));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ImportedQuantity", importedQuantity));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ExportedQuantity", exportedQuantity));
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsPreviousStockModified", effluentStockItem.IsPreviousHarvestYearStockModified));

                                    if (effluentStockItem.FertilizerProduction != 0)
                                    {
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertilizerProductionKindId", (int)effluentStockItem.FertilizerProduction));
                                    }
                                    else
                                    {
                                        sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FertilizerProductionKindId", null));
                                    }

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

                                    // Zero affected rows means no stock with this id exists in the
                                    // current domain. A critical NotExistError is attached to the
                                    // item, which blocks the final commit for the whole batch
                                    // while the loop carries on with the next item.
                                    if (sqlCommand.ExecuteNonQuery() == 0)
                                    {
                                        businessResult.EntitiesRef[effluentStockItem].Violations.Add(
                                            BusinessErrorKindsPV.EntityRef.NotExistError,
                                            BusinessViolationLevel.Critical,
                                            "Common.Message.ErrorEntityNotExist"
                                        );
                                    }
                                }
                            }

                            catch (SqlException ex)
                            {
                                // A SQL failure is analysed for the failing item and ends the
                                // loop, so the remaining items are not sent.
                                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, effluentStockItem, businessResult);
                                break;
                            }
                        }
                    }
                }
                // Placed after the connection's using block, so the connection is already disposed
                // when the scope completes.
                if (!businessResult.HasViolations())
                {
                    scope.Complete();
                }
            }
        }

        /// <summary>
        /// Méthode de mise à jour de calcul de production
        /// </summary>
        /// <param name="effluentStockId">Identifiant du stock d'effluent</param>
        /// <param name="calculatedProduction">Production calculée</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        /// <exceptions cref="ArgumentNullException">Paramètres null</exceptions>
        /// <exceptions cref="ArgumentException">Identifiant invalide</exceptions>
        public static void UpdateCalculatedProduction(Guid effluentStockId, decimal calculatedProduction, BusinessResult businessResult)
        {
            // Writes only CalculatedProduction for one stock, storing the value as given without
            // unit conversion. The session is created with a null connection and completed only
            // when businessResult.IsSuccess holds after the command. A missing row produces no
            // violation here.
            ParameterHelper.CheckNullParameter(effluentStockId, "effluentStockId");
            ParameterHelper.CheckNullParameter(calculatedProduction, "calculatedProduction");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = @"    UPDATE PV.EffluentStock
    SET PV.EffluentStock.CalculatedProduction = @CalculatedProduction
    WHERE PV.EffluentStock.DomainId = @DomainId
    AND PV.EffluentStock.Id = @Id;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = session.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockId));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CalculatedProduction", calculatedProduction));
                    dataAccessCommand.ExecuteNonQuery();
                }

                // IsSuccess is read from the result that may belong to the caller, so a violation
                // already present there also keeps the update uncommitted.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Méthode de mise à jour de la production estimée
        /// </summary>
        /// <param name="effluentStockId">Identifiant du stock d'effluent</param>
        /// <param name="estimatedProduction">Production estimée</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        /// <exceptions cref="ArgumentNullException">Paramètres null</exceptions>
        /// <exceptions cref="ArgumentException">Identifiant invalide</exceptions>
        public static void UpdateEstimatedProduction(Guid effluentStockId, decimal estimatedProduction, BusinessResult businessResult)
        {
            // Same pattern as UpdateCalculatedProduction, for EstimatedProduction. The value is
            // stored unconverted, whereas the instance overload further down computes it through
            // GetCalculatedProduction.
            ParameterHelper.CheckNullParameter(effluentStockId, "effluentStockId");
            ParameterHelper.CheckNullParameter(estimatedProduction, "estimatedProduction");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = @"    UPDATE PV.EffluentStock 
    SET PV.EffluentStock.EstimatedProduction = @EstimatedProduction
    WHERE PV.EffluentStock.DomainId = @DomainId
    AND PV.EffluentStock.Id = @Id;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = session.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockId));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EstimatedProduction", estimatedProduction));
                    dataAccessCommand.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

        }

        /// <summary>
        /// Méthode de suppression de stock d'effluents
        /// </summary>
        /// <param name="effluentStockFilter">Informations filtres de stock d'effluent</param>
        /// <param name="effluentStockIds">Liste des stocks d'effluents à supprimer</param>
        /// <param name="connect">Connection à utilise</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        /// <exceptions cref="ArgumentNullException">Liste de stock d'effluents nulle ou vide</exceptions>
        /// <exceptions cref="ArgumentException">Identifiant invalide</exceptions>
        public void DeleteEffluentStocks(EffluentStockFilter effluentStockFilter, List<Guid> effluentStockIds, Connect connect, BusinessResult businessResult)
        {
            // Deletes the listed stocks of the current domain in one statement. An empty list does
            // nothing and opens no scope.
            ParameterHelper.CheckNullParameter(effluentStockIds, "effluentStockIds");
            ParameterHelper.CheckNullParameter(effluentStockFilter, "effluentStockFilter");
            SyncSqlQueryService.CheckSyncNullParameter((effluentStockFilter.FilterInfoLevels & FilterInfoLevels.MaxDetail) == FilterInfoLevels.MaxDetail);
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            SqlCommand sqlCommand;
            string query = string.Empty;
            System.Transactions.TransactionScope scope;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;

            if (effluentStockIds.Count > 0)
            {
                using (scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    try
                    {
                        connectLocal = DalHelper.GetConnectLocal(connect);

                        try
                        {
                            // The used-stock check runs only during a MaxDetail sync of this
                            // concept with CheckUsedEffluentStocks set. A violation it records
                            // does not stop the DELETE, but it keeps the scope from completing, so
                            // the deletion is not committed.
                            if ((effluentStockFilter.FilterInfoLevels & FilterInfoLevels.MaxDetail) == FilterInfoLevels.MaxDetail && SyncSqlQueryService.CurrentSyncContext.SyncConcept == SyncConcept.EffluentStock && effluentStockFilter.CheckUsedEffluentStocks)
                            {
                                new EffluentStockRuleService().CheckUsedEffluentStock(effluentStockIds, connectLocal, businessResult);
                            }

                            if (effluentStockIds.IsNotNullOrEmpty())
                            {
                                query = @"  DELETE PV.EffluentStock 
                                                        FROM PV.EffluentStock
                                                        WHERE PV.EffluentStock.Id IN (SELECT Id FROM @EffluentStockIds) 
                                                        AND DomainId = @DomainId;";

                                using (sqlCommand = connectLocal.CreateSqlCommand(query))
                                {
                                    sqlCommand.Parameters.Clear();
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The ids go as a table-valued parameter, so the whole list is
                                    // removed by a single statement whatever its length.
                                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EffluentStockIds", effluentStockIds));

                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                                    sqlCommand.ExecuteNonQuery();
                                }

                                if (!businessResult.HasViolations())
                                {
                                    scope.Complete();
                                }
                            }
                        }
                        catch (SqlException sformatex)
                        {
                            // A SQL failure is reported and not rethrown; the scope is left
                            // uncompleted, so no row removal is committed.
                            new SqlDataExceptionHandlerEffluentStock().Analyze(sformatex, businessResult);
                        }
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Méthode de suppression de liste de stock d'effluents depuis l'année de campagne
        /// </summary>
        /// <param name="harvestYearIds">Liste d'identifiants des années de campagne</param>
        /// <param name="connect">Connection à utiliser</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        /// <exceptions cref="ArgumentNullException">Paramètres null</exceptions>
        /// <exceptions cref="ArgumentException">Identifiant invalide</exceptions>
        public void DeleteEffluentStocksFromHarvestYear(List<Guid> harvestYearIds, Connect connect, BusinessResult businessResult)
        {
            // Removes every stock of the listed harvest years in one statement. Unlike
            // DeleteEffluentStocks, it attaches no sync context and runs no used-stock check; an
            // empty list does nothing.
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = string.Empty;

            SqlCommand sqlCommand;
            System.Transactions.TransactionScope scope;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;

            if (harvestYearIds.Count > 0)
            {
                using (scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    try
                    {
                        connectLocal = DalHelper.GetConnectLocal(connect);

                        query = @"  DELETE PV.EffluentStock 
                                                        FROM PV.EffluentStock
                                                        WHERE PV.EffluentStock.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) 
                                                        AND DomainId = @DomainId;";

                        using (sqlCommand = connectLocal.CreateSqlCommand(query))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                            sqlCommand.ExecuteNonQuery();
                        }

                        // Nothing in this method adds a violation before this test, so only
                        // violations already present in the caller's result prevent the commit.
                        if (!businessResult.HasViolations())
                        {
                            scope.Complete();
                        }

                    }
                    catch (SqlException ex)
                    {
                        new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                }
            }
        }

        /// <summary>
        /// Méthode de récupération des données du stock effluents précédentes
        /// </summary>
        /// <param name="filter">Informations filtres de stock d'effluent dont le filtre de règles métiers</param>
        /// <param name="connect">Connection</param>
        /// <returns>les données du stock effluents précédentes</returns>
        /// <exceptions cref="ArgumentException">Authorisations insuffisantes</exceptions>
        /// <exceptions cref="ArgumentNullException">Identifiant invalide</exceptions>
        public BusinessResult GetPreviousEffluentStockData(EffluentStockFilter filter, out decimal treatment, out decimal importedQuantity, out decimal exportedQuantity, out decimal estimatedProduction, ConnectBase connect)
        {
            // Reads the stock matching the filter's source fertilizer, farm and year. Imported,
            // exported and estimated quantities are converted from the reference unit to the
            // fertilizer's unit, while treatment is returned as stored. All outputs are 0 when no
            // row matches, and the returned result carries any violation.
            ParameterHelper.CheckNullParameter(filter.SourceFertilizerId, "fertilizerId");
            ParameterHelper.CheckNullParameter(filter.SourceFarmId, "farmId");
            ParameterHelper.CheckNullParameter(filter.SourceHarvestYearId, "harvestYearId");

            BusinessResult businessResult = new BusinessResult();
            var query = string.Empty;

            // Outputs are set before any early return, so callers always receive defined numbers
            // even when the method stops on a violation.
            treatment = 0;
            importedQuantity = 0;
            exportedQuantity = 0;
            estimatedProduction = 0;

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                var conversionBusinessResult = new BusinessResult();
                var unitConversionBusinessResult = new BusinessResult();

                // get conversion Value for Fertilizer Unit
                var fertilizerUnitId = GetFertilizerUnitId(filter.SourceFertilizerId, (Progiciel.Data.Connect)connect, conversionBusinessResult);
                // Each lookup fills its own result, which is merged so that its violations end the
                // method early and reach the caller.
                businessResult.Merge(conversionBusinessResult);
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                // The passed ConnectBase is cast to the concrete Connect type the unit helpers
                // take, as for the unit-id lookup just above.
                var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.FertilizerStock, (Progiciel.Data.Connect)connect, unitConversionBusinessResult);
                businessResult.Merge(unitConversionBusinessResult);
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                query = @"SELECT   PV.EffluentStock.Treatment,
                                                                PV.EffluentStock.ImportedQuantity,
                                                                PV.EffluentStock.ExportedQuantity,
                                                                PV.EffluentStock.EstimatedProduction
                                                    FROM       PV.EffluentStock 
                                                    WHERE      PV.EffluentStock.FertilizerId = @FertilizerId
                                                        AND     PV.EffluentStock.FarmId	= @FarmId
                                                        AND     PV.EffluentStock.HarvestYearId = @HarvestYearId
                                                        AND     PV.EffluentStock.DomainId = @DomainId";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@FertilizerId", filter.SourceFertilizerId);
                    cmd.SetParam("@FarmId", filter.SourceFarmId);
                    cmd.SetParam("@HarvestYearId", filter.SourceHarvestYearId);

                    using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
                    {
                        if (businessResult.IsSuccess && readerResult != null)
                        {
                            // When several rows match, each one overwrites the outputs, so the
                            // values of the last row read are returned.
                            while (readerResult.Read())
                            {
                                treatment = readerResult.GetValue<decimal>("Treatment");
                                // Converts from the reference unit back to the fertilizer's unit,
                                // the opposite direction of the ConvertToReferenceUnit calls in
                                // the insert and update paths.
                                importedQuantity = CommonUnitRuleDalService.ConvertFromReferenceUnit(fertilizerUnitId.Value, readerResult.GetValue<decimal>("ImportedQuantity"), unitConversions).Value;
                                exportedQuantity = CommonUnitRuleDalService.ConvertFromReferenceUnit(fertilizerUnitId.Value, readerResult.GetValue<decimal>("ExportedQuantity"), unitConversions).Value;
                                estimatedProduction = CommonUnitRuleDalService.ConvertFromReferenceUnit(fertilizerUnitId.Value, readerResult.GetValue<decimal>("EstimatedProduction"), unitConversions).Value;
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Totals delivery-note spreading quantities of one fertilizer for one farm and harvest
        /// year. Exported amounts come from notes where the farm is producer, imported amounts from
        /// notes where it is receiver. Each total is divided by the fertilizer unit's conversion
        /// factor, and outputs stay 0 when no note matches or the factor is not positive.
        /// </summary>
        public static BusinessResult GetFertilizerDeliveryNoteResume(Guid farmId, Guid harvestYearId,
                                                                     Guid fertilizerId, out decimal importedQuantity, out decimal exportedQuantity,
                                                                     ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");
            ParameterHelper.CheckNullParameter(fertilizerId, "fertilizerId");
            BusinessResult businessResult = new BusinessResult();

            importedQuantity = 0;
            exportedQuantity = 0;
            var value = 0M;

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Unlike the table variables in LoadEffluentStocks, which sum
                // FertilizerDeliveryNote.Quantity, this sums the spreading lines. The WHERE clause
                // tests columns of the left-joined notes, so a fertilizer without a matching note
                // yields no row, and only the first row is read.
                var queryExport = @"  SELECT    SUM(Export.Quantity) as ExportQuantity
                                        , PV.Unit.Conversion as ConversionValue
                                    FROM PV.Supply

                                    INNER JOIN PV.Unit ON (PV.Supply.UnitId = PV.Unit.Id)

                                    LEFT OUTER                           
                                    JOIN PV.FertilizerDeliveryNote AS F_Producer ON( F_Producer.DomainId = PV.Supply.DomainId
                                    AND F_Producer.FertilizerId = PV.Supply.Id)
                                     
                                    LEFT OUTER        
                                    JOIN PV.FertilizerDeliveryNote_Spreading AS Export ON(Export.DomainId = F_Producer.DomainId
                                    AND Export.FertilizerDeliveryNoteId = F_Producer.Id)

                                    WHERE PV.Supply.DomainId = @DomainId 
                                    AND PV.Supply.Id = @FertilizerId
                                    AND F_Producer.ProducerId = @FarmId
                                    AND F_Producer.HarvestYearId = @HarvestYearId

                                    GROUP BY PV.Supply.Id, PV.Unit.Conversion ";

                using (DataAccessCommand cmdExport = session.CreateSqlCommand(queryExport))
                {
                    cmdExport.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmdExport.SetParam("@FertilizerId", fertilizerId);
                    cmdExport.SetParam("@HarvestYearId", harvestYearId);
                    cmdExport.SetParam("@FarmId", farmId);

                    using (DataAccessReaderResult readerResult = cmdExport.ExecuteReader())
                    {
                        if (readerResult.Read())
                        {
                            value = SqlQueryService.GetDecimalFromDataReader(readerResult, "ConversionValue");
                            if (value > 0)
                            {
                                // Example: a summed quantity of 2500 with a factor of 1000 gives
                                // 2.5.
                                exportedQuantity = SqlQueryService.GetDecimalFromDataReader(readerResult, "ExportQuantity") / value;
                            }
                        }
                    }
                }


                // Import side: the same query, with the note matched on ReceiverId instead of
                // ProducerId.
                var queryImport = @"  SELECT    SUM(Import.Quantity) as ImportQuantity
                                        , PV.Unit.Conversion as ConversionValue
                                    FROM PV.Supply

                                    INNER JOIN PV.Unit ON (PV.Supply.UnitId = PV.Unit.Id)

                                    LEFT OUTER                          
                                    JOIN PV.FertilizerDeliveryNote AS F_Receiver ON(F_Receiver.DomainId = PV.Supply.DomainId
                                    AND F_Receiver.FertilizerId = PV.Supply.Id)
   
                                    LEFT OUTER                          
                                    JOIN PV.FertilizerDeliveryNote_Spreading AS Import ON(Import.DomainId = F_Receiver.DomainId
                                    AND Import.FertilizerDeliveryNoteId = F_Receiver.Id)

                                    WHERE PV.Supply.DomainId = @DomainId 
                                    AND PV.Supply.Id = @FertilizerId
                                    AND F_Receiver.ReceiverId = @FarmId
                                    AND F_Receiver.HarvestYearId = @HarvestYearId

                                    GROUP BY PV.Supply.Id, PV.Unit.Conversion ";

                using (DataAccessCommand cmdImport = session.CreateSqlCommand(queryImport))
                {
                    cmdImport.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmdImport.SetParam("@FertilizerId", fertilizerId);
                    cmdImport.SetParam("@HarvestYearId", harvestYearId);
                    cmdImport.SetParam("@FarmId", farmId);

                    using (DataAccessReaderResult readerResult = cmdImport.ExecuteReader())
                    {
                        if (readerResult.Read())
                        {
                            // The conversion factor is read again from the import row into the
                            // shared variable before dividing.
                            value = SqlQueryService.GetDecimalFromDataReader(readerResult, "ConversionValue");
                            if (value > 0)
                            {
                                importedQuantity = SqlQueryService.GetDecimalFromDataReader(readerResult, "ImportQuantity") / value;
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Calcul de la production à partir de l'azote des élevages
        /// </summary>
        /// <param name="effluentStockId">Identifiant du stock d'effluent</param>
        /// <param name="connect">Connection à utiliser</param>
        /// <param name="businessResult">Résultat de l'opération</param>
        /// <returns>Production calculée</returns>
        private decimal GetCalculatedProduction(Guid effluentStockId, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Derives a production for one stock from livestock nitrogen. It loads the stock's
            // farm, fertilizer and year, then sums the nitrogen sent to that fertilizer. It reads
            // the fertilizer's N content and livestock-origin share for the year, plus the stock's
            // treatment rate, and applies the formula below. Returns 0 when the stock is missing,
            // when either factor is not positive, or after a SQL error.
            ParameterHelper.CheckNullParameter(effluentStockId, "effluentStockId");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            EffluentStock effluentStock = null;
            SqlCommand sqlCommand;
            SqlDataReader reader;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;

            decimal nValue = 0;
            decimal divider = 0;
            decimal nPercent = 0;
            decimal treatmentRate = 0;
            decimal calculatedProduction = 0;

            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                string queryEffluentStock = @"   SELECT  PV.EffluentStock.Id AS Id
                                                    , PV.EffluentStock.HarvestYearId AS HarvestYearId
                                                    , PV.EffluentStock.FertilizerId AS FertilizerId
                                                    , PV.EffluentStock.FarmId AS FarmId
                                         FROM PV.EffluentStock 
                                         WHERE PV.EffluentStock.DomainId = @DomainId
                                         AND PV.EffluentStock.Id = @Id";

                // Same nitrogen sum as the enrichment query in LoadEffluentStocks, except that the
                // domain is tested only on the distribution table here.
                string queryAverageLivestock = @"   SELECT SUM((((ISNULL(PV.AverageLivestock.NManageable, PV.AverageLivestock.N) * PV.AverageLivestock.Quantity / 12) * PV.AverageLivestock.BuildingPresence) * PV.AverageLivestock_Fertilizer.Distribution)/100)
                                            FROM PV.AverageLivestock
                                                INNER JOIN PV.AverageLivestock_Fertilizer
                                                ON PV.AverageLivestock.Id = PV.AverageLivestock_Fertilizer.AverageLivestockId
                                            WHERE PV.AverageLivestock_Fertilizer.FertilizerId = @FertilizerId
                                            AND PV.AverageLivestock.FarmId = @FarmId
                                            AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                            AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId;";

                string queryFertilizerDataSet = @"    SELECT PV.FertilizerDataSet.N
                                             , PV.FertilizerDataSet.LivestockOrigin
                                        FROM PV.FertilizerDataSet
                                        WHERE PV.FertilizerDataSet.FertilizerSupplyId = @FertilizerId
                                        AND PV.FertilizerDataSet.HarvestYearId = @HarvestYearId
                                        AND PV.FertilizerDataSet.DomainId = @DomainId;";

                string queryEffluentStockTreatment = @"  SELECT PV.EffluentStock.Treatment
                                            FROM PV.EffluentStock
                                            WHERE PV.EffluentStock.Id = @Id
                                            AND PV.EffluentStock.DomainId = @DomainId;";

                // The test uses the caller's result, so a violation already present skips every
                // query and the method returns 0.
                if (!businessResult.HasViolations())
                {
                    // éléments du stock d'effluent
                    using (SqlCommand sqlCmd = sqlCommand = connectLocal.CreateSqlCommand(queryEffluentStock))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader readerTemp = reader = sqlCommand.ExecuteReader())
                        {
                            // When no row matches, effluentStock stays null and all later queries
                            // are skipped.
                            while (reader.Read())
                            {
                                effluentStock = new EffluentStock();
                                effluentStock.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                effluentStock.HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                                effluentStock.FertilizerId = SqlQueryService.GetGuidFromDataReader(reader, "FertilizerId");
                                effluentStock.FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                            }
                        }
                    }

                    if (effluentStock != null)
                    {
                        // N des élevages
                        using (SqlCommand sqlCmd = sqlCommand = connectLocal.CreateSqlCommand(queryAverageLivestock))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStock.FertilizerId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStock.HarvestYearId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", effluentStock.FarmId));
                            nValue = SqlQueryService.GetDecimalScalar(sqlCommand);
                        }

                        // N de l'engrais et le pourcentage provenant des élevages
                        using (SqlCommand sqlCmd = sqlCommand = connectLocal.CreateSqlCommand(queryFertilizerDataSet))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", effluentStock.FertilizerId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", effluentStock.HarvestYearId));

                            using (SqlDataReader readerTemp = reader = sqlCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // N is divided by 1000 and LivestockOrigin by 100; if several
                                    // data-set rows match, the last one read sets both values.
                                    divider = SqlQueryService.GetDecimalFromDataReader(reader, "N") / 1000;
                                    nPercent = SqlQueryService.GetDecimalFromDataReader(reader, "LivestockOrigin") / 100;
                                }
                            }
                        }

                        using (SqlCommand sqlCmd = sqlCommand = connectLocal.CreateSqlCommand(queryEffluentStockTreatment))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStock.Id));
                            treatmentRate = SqlQueryService.GetDecimalScalar(sqlCommand);
                        }

                        // Both factors divide the result; they stay 0 when the fertilizer has no
                        // data-set row for that year, and then the result stays 0.
                        if (divider > 0 && nPercent > 0)
                        {
                            // nValue times (100 - treatment) times 1000, divided by 100 times
                            // divider, then by nPercent. Example: nValue 40, treatment 25, N 6
                            // (divider 0.006), LivestockOrigin 50 (nPercent 0.5). That gives
                            // 40*75*1000 = 3,000,000, then 100*0.006 = 0.6, 3,000,000/0.6 =
                            // 5,000,000, and 5,000,000/0.5 = 10,000,000.
                            calculatedProduction = nValue * (100 - treatmentRate) * 1000 / (100 * divider) / nPercent;
                        }
                    }
                }
                return calculatedProduction;
            }

            catch (SqlException ex)
            {
                // The error is analysed against the stock read so far, which may still be null,
                // and 0 is returned.
                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, effluentStock, businessResult);
                return 0;
            }

            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }


        /// <summary>
        /// Mise à jour production estimée
        /// </summary>
        public void UpdateEstimatedProduction(Guid effluentStockId, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Recomputes the production with GetCalculatedProduction and stores it as
            // EstimatedProduction inside one transaction scope; CalculatedProduction is left as it
            // is. A missing stock is reported as a critical NotExistError on a stub entity
            // carrying only the id. Any violation prevents the commit.
            ParameterHelper.CheckNullParameter(effluentStockId, "effluentStockId");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = string.Empty;
            SqlCommand sqlCommand;
            System.Transactions.TransactionScope scope;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;
            decimal calculatedProduction = 0;

            using (scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // When the stock does not exist this returns 0, and the UPDATE below affects
                    // no row, which is what raises the NotExistError.
                    calculatedProduction = GetCalculatedProduction(effluentStockId, connectLocal, businessResult);

                    if (!businessResult.HasViolations())
                    {
                        query = @" UPDATE PV.EffluentStock 
                                                        SET PV.EffluentStock.EstimatedProduction = @EstimatedProduction
                                                        WHERE PV.EffluentStock.DomainId = @DomainId
                                                        AND PV.EffluentStock.Id = @Id;";

                        using (sqlCommand = connectLocal.CreateSqlCommand(query))
                        {
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockId));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EstimatedProduction", calculatedProduction));
                            if (sqlCommand.ExecuteNonQuery() == 0)
                            {
                                businessResult.EntitiesRef[new EffluentStock() { Id = effluentStockId }].Violations.Add(
                                            BusinessErrorKindsPV.EntityRef.NotExistError,
                                            BusinessViolationLevel.Critical,
                                            "Common.Message.ErrorEntityNotExist"
                                        );
                            }
                        }

                        if (!businessResult.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Comparer prévisionnel et calculé
        /// </summary>
        public bool? CompareCalculatedProductionToEstimatedProduction(Guid effluentStockId, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Compares the calculated production with the stored EstimatedProduction. Returns null
            // when the stored value is missing or NULL, or after a SQL error. Returns true when
            // the absolute difference rounds to 0 at zero decimals, and false otherwise.
            ParameterHelper.CheckNullParameter(effluentStockId, "effluentStockId");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = string.Empty;
            SqlCommand sqlCommand;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;
            decimal estimatedProduction = 0;
            decimal nCalc = 0;


            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // With a violation present the SELECT is skipped; estimatedProduction then keeps 0
                // and the comparison below runs with that value.
                nCalc = GetCalculatedProduction(effluentStockId, connectLocal, businessResult);

                if (!businessResult.HasViolations())
                {
                    query = @"  SELECT PV.EffluentStock.EstimatedProduction
                                                    FROM PV.EffluentStock
                                                    WHERE PV.EffluentStock.Id = @Id
                                                    AND PV.EffluentStock.DomainId = @DomainId;";

                    using (sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", effluentStockId));
                        // The scalar is converted to text and parsed with the current culture. A
                        // missing row makes ExecuteScalar return null, and no comparison is made.
                        object estimatedResult = sqlCommand.ExecuteScalar();
                        if (estimatedResult == null || estimatedResult == DBNull.Value)
                        {
                            return null;
                        }
                        estimatedProduction = decimal.Parse(estimatedResult.ToString(), CultureInfo.CurrentCulture);
                    }
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Example: calculated 1000.4 against estimated 1000 gives a difference of 0.4, rounded
            // to 0, so true; 1000.7 against 1000 gives 0.7, rounded to 1, so false.
            if (Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Library, System.Math.Abs(nCalc - estimatedProduction), 0) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Méthode de récupération de la quantité de la campagne précédente
        /// </summary>
        /// <param name="fertilizerId">identifiant de l'engrais</param>
        /// <param name="farmId">identifiant de l'exploitation</param>
        /// <param name="harvestYearId">identifiant de l'année de campagne</param>
        /// <param name="connect">connection</param>
        /// <param name="businessResult">résultat de l'opération</param>
        public decimal GetPreviousHarvestYearStock(Guid fertilizerId, Guid farmId, Guid harvestYearId, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Returns what remained of the stock at the end of the previous harvest year, in the
            // fertilizer's unit. That is the previous year's stock balance minus the quantities of
            // realised actions using this fertilizer on the farm's plots that year, floored at 0.
            // The previous year is the HarvestYear whose YearId is one below the given year's.
            ParameterHelper.CheckNullParameter(fertilizerId, "fertilizerId");
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = string.Empty;
            string queryActionSupport_Supply = string.Empty;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;
            SqlCommand sqlCommand;
            Guid? fertilizerUnitId;
            decimal previousStockQuantity = 0;
            decimal deliveryNoteQuantityTreatment = 0;

            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                // Shared prefix of both batches. It loads the domain's harvest years into a table
                // variable and sets @previousYearId to the year whose YearId is one less than the
                // current one. With no such year the variable stays NULL, every comparison with it
                // fails, and both queries return NULL, read as 0.
                string queryPreviousHarvestYear = @"
                --Récupération de l''identifiant de la campagne précédente
                DECLARE @year TABLE (Id uniqueidentifier,YearId int)
                DECLARE @currentYear int
                DECLARE @previousYearId uniqueidentifier

                INSERT INTO @year (Id, YearId)
                SELECT PV.HarvestYear.Id,PV.HarvestYear.YearId
                FROM PV.HarvestYear
                WHERE PV.HarvestYear.DomainId = @DomainId

                SELECT @currentYear = YearId
                FROM @year
                WHERE Id = @harvestYearId

                SELECT @previousYearId = Id
                FROM @year
                WHERE YearId = @currentYear -1                 
                ";

                // Balance of the previous year's row: estimated production plus its own
                // carried-over stock plus imports minus exports, all in the reference unit. A NULL
                // in any column makes the whole expression NULL, which counts as 0. Example: 100 +
                // 20 + 10 - 5 = 125.
                query = queryPreviousHarvestYear + @"
                --Calcul de la quantité                           
                SELECT (PV.EffluentStock.EstimatedProduction + PV.EffluentStock.PreviousHarvestYearStock + PV.EffluentStock.ImportedQuantity - PV.EffluentStock.ExportedQuantity)
                FROM PV.EffluentStock
                    INNER JOIN PV.Fertilizer ON PV.Fertilizer.DomainId = PV.EffluentStock.DomainId 
                        AND PV.Fertilizer.FertilizerId = PV.EffluentStock.FertilizerId
                WHERE PV.EffluentStock.FertilizerId = @FertilizerId
                    AND PV.EffluentStock.FarmId = @FarmId
                    AND PV.EffluentStock.HarvestYearId = @previousYearId
                    AND PV.EffluentStock.DomainId = @DomainId
                ;";

                // Sum of the quantities of this fertilizer used by actions with the given status
                // on plots of this farm during the previous year; the join to PV.Fertilizer keeps
                // only supplies that are fertilizers.
                queryActionSupport_Supply = queryPreviousHarvestYear + @"
                --Calcul de la quantité                               
                SELECT SUM(PV.ActionSupport_Supply.Quantity)
                FROM PV.ActionSupport_Supply
                INNER JOIN PV.Fertilizer 
                    ON PV.Fertilizer.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.ActionSupport_Supply.SupplyId                  
                INNER JOIN PV.Plot
                        ON (PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId AND PV.ActionSupport_Supply.DomainId = PV.Plot.DomainId)
                INNER JOIN PV.Action
                        ON PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.Action.DomainId = PV.ActionSupport_Supply.DomainId    
                WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                AND PV.ActionSupport_Supply.SupplyId = @FertilizerId
                AND PV.Action.ActionStatusId = @ActionStatusId
                AND PV.Plot.FarmId = @FarmId
                AND PV.Action.HarvestYearId = @previousYearId
                ;";

                Dictionary<Guid, decimal> unitConversions;
                unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.FertilizerStock, connectLocal, businessResult);
                // Both queries are skipped when the conversion lookup, or a violation already in
                // the caller's result, left a violation; the method then returns 0.
                if (!businessResult.HasViolations())
                {
                    using (sqlCommand = connectLocal.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizerId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                        object stockResult = sqlCommand.ExecuteScalar();
                        if (stockResult != null && stockResult != DBNull.Value)
                        {
                            previousStockQuantity = (decimal)stockResult;
                        }
                    }

                    using (sqlCommand = connectLocal.CreateSqlCommand(queryActionSupport_Supply))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", fertilizerId));
                        // The realised status id comes from the enum's data value, a string parsed
                        // as an integer with the invariant culture, whereas
                        // GetStandardizedOrganicFertilizerQuantities casts the enum directly.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", int.Parse(EnumHelper.GetDataValue<ActionStatuses>(ActionStatuses.Realised), CultureInfo.InvariantCulture)));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                        object deliveryNoteQuantityResult = sqlCommand.ExecuteScalar();
                        if (deliveryNoteQuantityResult != null && deliveryNoteQuantityResult != DBNull.Value)
                        {
                            deliveryNoteQuantityTreatment = (decimal)deliveryNoteQuantityResult;
                        }
                    }
                    fertilizerUnitId = GetFertilizerUnitId(fertilizerId, connect, businessResult);
                    if (!businessResult.HasViolations() && !fertilizerUnitId.IsNullOrEmpty())
                    {
                        // Both raw figures are converted from the reference unit before they are
                        // subtracted; without a known unit they are used unconverted.
                        previousStockQuantity = CommonUnitRuleDalService.ConvertFromReferenceUnit(fertilizerUnitId.Value, previousStockQuantity, unitConversions).Value;
                        if (!businessResult.HasViolations())
                        {
                            deliveryNoteQuantityTreatment = CommonUnitRuleDalService.ConvertFromReferenceUnit(fertilizerUnitId.Value, deliveryNoteQuantityTreatment, unitConversions).Value;
                        }
                    }
                }
            }

            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
            }

            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Example: a previous balance of 125 and realised use of 150 gives -25, returned as 0;
            // with use of 50 the result is 75. After a reported SQL error, whatever values were
            // read so far are used.
            return (previousStockQuantity - deliveryNoteQuantityTreatment) >= 0 ? (previousStockQuantity - deliveryNoteQuantityTreatment) : 0;
        }

        /// <summary>
        /// Méthode de récupération des quantité annuelle de l'azote contenue dans le fumier 
        /// </summary>
        /// <param name="farmId">identifiant de l'exploitation</param>
        /// <param name="harvestYearId">identifiant de l'année de campagne</param>
        /// <param name="nTotalManageable">quantité de l'azote totale manageable</param>
        /// <param name="nTotalNotManageable">quantité de l'azote totale non manageable</param>
        /// <exceptions cref="ArgumentException">Authorisations insuffisantes</exceptions>
        /// <exceptions cref="ArgumentNullException">Identifiant invalide</exceptions>
        public void GetNTotalQuantity(Guid farmId, Guid harvestYearId, out decimal nTotalManageable, out decimal nTotalNotManageable, BusinessResult businessResult)
        {
            // Gives the farm's total manageable nitrogen for the year from its livestock, and the
            // non-manageable total from FertiAccessDalService. The method always opens its own
            // Connect, disposed in finally. Both outputs stay 0 on failure.
            ParameterHelper.CheckNullParameter(farmId, "farmId");
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            nTotalManageable = 0;
            nTotalNotManageable = 0;

            Lanlavik.Progiciel.Data.Connect connect = new Lanlavik.Progiciel.Data.Connect();
            SqlCommand sqlCommand;
            // Per livestock line: Quantity times NManageable (or N when NULL) times
            // BuildingPresence, over 12, summed for the farm and year. Unlike the per-fertilizer
            // sums, there is no Distribution factor. Example: Quantity 24, N 100, BuildingPresence
            // 6 gives 24*100*6/12 = 1200.
            string _queryFarmStockParam = @"   
SELECT SUM((PV.AverageLivestock.Quantity * ISNULL(PV.AverageLivestock.NManageable, PV.AverageLivestock.N) * PV.AverageLivestock.BuildingPresence)/12)
FROM PV.AverageLivestock
WHERE PV.AverageLivestock.FarmId = @FarmId
AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
AND PV.AverageLivestock.DomainId = @DomainId;";

            try
            {
                connect.Open();
                using (sqlCommand = connect.CreateSqlCommand(_queryFarmStockParam))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    // The scalar is turned into text. A NULL sum comes back as DBNull, whose text
                    // is empty, giving 0; otherwise the query runs a second time and its text is
                    // parsed with the current culture.
                    nTotalManageable = !string.IsNullOrEmpty(sqlCommand.ExecuteScalar().ToString()) ? decimal.Parse(sqlCommand.ExecuteScalar().ToString(), CultureInfo.CurrentCulture) : 0;
                }

                // The non-manageable value is kept only while the merged result is a success, so a
                // violation already in the caller's result also leaves it at 0.
                BusinessResult<decimal> notManageableBusinessResult = Lanlavik.PV.Engine.Fertilizing.FertiAccessDalService.GetNTotalNotManageable(harvestYearId, farmId, connect);
                businessResult.Merge(notManageableBusinessResult);
                if (businessResult.IsSuccess)
                {
                    nTotalNotManageable = notManageableBusinessResult.Value;
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
            }
            finally
            {
                if (connect != null)
                    connect.Dispose();
            }
        }


        /// <summary>
        /// Retourne l'identifiant de l'unité associée à un engrais
        /// </summary>
        private Guid? GetFertilizerUnitId(Guid fertilizerId, Lanlavik.Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Reads PV.Supply.UnitId for the fertilizer in the current domain. Returns Guid.Empty
            // when no supply row exists, and null after a SQL error, which is reported. Callers
            // test the result with IsNullOrEmpty before converting any quantity.
            ParameterHelper.CheckNullParameter(fertilizerId, "fertilizerId");
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            string query = string.Empty;
            Lanlavik.Progiciel.Data.Connect connectLocal = null;
            Guid fertilizerUnitId;

            query = @"   SELECT PV.Supply.UnitId
                                            FROM PV.Supply
                                            WHERE PV.Supply.Id = @Id
                                            AND PV.Supply.DomainId = @DomainId;";
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fertilizerId));
                    // ExecuteScalar gives null when there is no row; otherwise the query is
                    // executed again and that second value is cast to Guid.
                    fertilizerUnitId = sqlCommand.ExecuteScalar() == null ? Guid.Empty : (Guid)sqlCommand.ExecuteScalar();
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerEffluentStock().Analyze(ex, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return fertilizerUnitId;
        }


        /// <summary>
        /// Lists quantities of fertilizers applied by realised actions on the farm's plots for the
        /// year. Only fertilizers with IsStandardizedOrApproved set to 1 and supply fertilizer kind
        /// code "ORG" are included. Each row also carries the fertilizer's N content and
        /// livestock-origin share from that year's data set. Each row read becomes one
        /// StandardizedOrganicFertilizerQuantity, with the quantity taken as stored and no unit
        /// conversion.
        /// </summary>
        public BusinessResult<IEnumerable<StandardizedOrganicFertilizerQuantity>> GetStandardizedOrganicFertilizerQuantities(Guid farmId, Guid harvestYearId)
        {
            var businessResult = new BusinessResult<IEnumerable<StandardizedOrganicFertilizerQuantity>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                // The unit is matched in the current domain or in the domain from
                // GetLanlavikDomainId; being a left join, a supply without a unit still yields
                // rows.
                string query = $@"SELECT 
    ASS.Quantity,
    FDS.N,
    FDS.LivestockOrigin,
    U.Conversion
FROM
   	PV.Action INTERV
   	INNER JOIN PV.ActionSupport_Supply ASS  ON (ASS.DomainId = INTERV.DomainId AND ASS.ActionId = INTERV.Id)
   	INNER JOIN PV.Plot P ON (P.DomainId = ASS.DomainId AND P.SupportId = ASS.SupportId)
   	INNER JOIN PV.Supply S ON (S.DomainId = ASS.DomainId AND S.Id = ASS.SupplyId)
   	LEFT OUTER JOIN PV.Unit U ON (U.Id = S.UnitId AND (U.DomainId = S.DomainId OR U.DomainId = @LanlavikDomaindId))
   	INNER JOIN PV.Fertilizer F ON (F.DomainId = S.DomainId AND F.FertilizerId = S.Id)
   	INNER JOIN PV.FertilizerDataSet FDS ON (FDS.DomainId = F.DomainId AND FDS.FertilizerSupplyId = F.FertilizerId AND FDS.HarvestYearId = INTERV.HarvestYearId)
    INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId
    INNER JOIN PV_System.SupplyFertilizerKind SFK ON SFK.Id = SK.SupplyFertilizerKindId
WHERE
   	INTERV.DomainId = @DomainId
    AND P.FarmId = @FarmId
    AND INTERV.HarvestYearId = @HarvestYearId
    AND INTERV.ActionStatusId = @ActionStatusId
	AND INTERV.HarvestYearId = @HarvestYearId
	AND SFK.Code = @SupplyFertilizerKindCode
    AND F.IsStandardizedOrApproved = 1 ;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@LanlavikDomaindId", SqlQueryService.GetLanlavikDomainId());
                    cmd.SetParam("@HarvestYearId", harvestYearId);
                    cmd.SetParam("@FarmId", farmId);
                    // Passes the integer value of ActionStatuses.Realised, so only realised
                    // actions are counted.
                    cmd.SetParam("@ActionStatusId", (int)ActionStatuses.Realised);
                    cmd.SetParam("@SupplyFertilizerKindCode", "ORG");

                    using (DataAccessReaderResult readerResult = cmd.ExecuteReader())
                    {
                        var values = new List<StandardizedOrganicFertilizerQuantity>();
                        while (readerResult.Read())
                        {
                            var sofq = new StandardizedOrganicFertilizerQuantity
                            {
                                Quantity = SqlQueryService.GetNullableDecimalFromDataReader(readerResult, "Quantity"),
                                ContentN = SqlQueryService.GetNullableDecimalFromDataReader(readerResult, "N"),
                                LivestockOrigin = SqlQueryService.GetNullableDecimalFromDataReader(readerResult, "LivestockOrigin"),
                            };
                            values.Add(sofq);
                        }

                        // The session is completed before the values are attached, and the list is
                        // returned whether or not the result reports success.
                        if (businessResult.IsSuccess)
                        {
                            session.Complete();
                        }

                        businessResult.Value = values;
                        return businessResult;
                    }
                }
            }
        }
    }
}

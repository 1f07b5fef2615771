/*
 * Reads and writes operation prices, which are rows of PV.OperationPrice keyed by operation, farm
 * group and harvest year, and serves price screens, sync export and economic recalculation. Load
 * chooses one of two query paths, turns each row into an OperationPrice keyed by
 * OperationPriceKey, and then drops operations the user has no rights on. Update updates each
 * price, inserts the ones no row matched, and invalidates economic results for the touched farm
 * group and harvest year pairs. Retrieve feeds missing prices from the previous harvest year into
 * Update. Reads multiply hourly prices by 60 and convert surface prices through the plot surface
 * unit, and writes divide by 60 and convert back.
 */
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Core.Economic.Operation
{
    /// <summary>
    /// A static class with no fields, so every call gets its connection and result objects through
    /// parameters. Most methods open a DataAccessSession on the given connection and call Complete
    /// only while their BusinessResult still reports success. A failed step therefore leaves its
    /// session uncompleted.
    /// </summary>
    public static class OperationPriceDalService
    {
        /// <summary>
        /// Returns the prices for the filter's current harvest year, keyed by operation and farm
        /// group. The filter must be an OperationPriceFilter, because it is cast to one to read
        /// IsFilteredOnUsedOperations, and any other type makes the cast throw
        /// InvalidCastException. Failures are reported through the returned BusinessResult. The
        /// early returns hand back whatever the dictionary already holds at that point.
        /// </summary>
        public static BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> Load(FilterBase filter, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            //Synchro
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.OperationPrice);
            
            BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> brOpePrices = new BusinessResult<Dictionary<OperationPriceKey, OperationPrice>>();
            brOpePrices.Value = new Dictionary<OperationPriceKey, OperationPrice>();

            Unit plotUnit;
            Dictionary<Guid, decimal> unitUsage;
            // The plot surface unit and the economic unit conversions are loaded once here and
            // passed to the readers, so every row's SurfacePrice is converted with the same table.
            brOpePrices.Merge(LoadPlotUnitAndConversions(connect, out plotUnit, out unitUsage));

            //on filtre sur les opérations lors d'un chargement des prix apres changement de campagne
            // ne charge que les opérations existantes sur les travaux de la campagne actuelle et/ou sur la campagne précédente 
            bool filterOnUsedOperation = ((OperationPriceFilter)filter).OperationPriceSettings.IsFilteredOnUsedOperations;
            // The used-operations path runs two queries into the same dictionary. The first loads
            // operations that already carry a price in the current harvest year. The second loads
            // operations used in actions of the current or previous harvest year, without prices.
            // Both readers skip keys that are already present, so for one operation and farm group
            // the priced entry from the first query wins over the price-less entry from the
            // second.
            if (filterOnUsedOperation)
            {
                LoadOperationsWithPrices(filter, plotUnit, unitUsage, connect, brOpePrices);
                if (!brOpePrices.IsSuccess)
                {
                    return brOpePrices;
                }

                List<Guid> harvestYearIds = new List<Guid>
                {
                    filter.DefaultFilterSettings.HarvestYearId
                };
                // The previous harvest year can come back as null when none exists. In that case
                // only actions of the current harvest year count.
                BusinessResult<Guid?> previousHarvestYearId = HarvestYearDalService.GetPreviousHarvestYearId(harvestYearIds[0], connect as Connect);
                brOpePrices.Merge(previousHarvestYearId);
                if (!brOpePrices.IsSuccess)
                {
                    return brOpePrices;
                }

                if (previousHarvestYearId.Value.HasValue)
                {
                    harvestYearIds.Add(previousHarvestYearId.Value.Value);
                }

                // The nullable previous year is passed on as is, and LoadOperationsInActions
                // builds its SQL differently depending on whether it has a value.
                LoadOperationsInActions(filter, connect, filter.DefaultFilterSettings.HarvestYearId, previousHarvestYearId.Value, brOpePrices);
            }
            else
            {
                // The other path returns every eligible operation for each filtered farm group,
                // whether or not a price row exists for the pair.
                LoadAllOperations(filter, plotUnit, unitUsage, connect, brOpePrices);
            }

            // Rights filtering runs after either path has filled the dictionary, so it applies the
            // same way to both.
            ApplyOperationRights(filter, brOpePrices.Value, connect);

            return brOpePrices;
        }

        /// <summary>
        /// Removes entries whose operation is missing from the operations loaded with ApplyRights
        /// set. It runs only when the filter asks for rights and the dictionary holds at least one
        /// entry. If the rights query returns null or no operations, the dictionary is left
        /// untouched rather than emptied. Errors from LoadOperations land in a local BusinessResult
        /// that is not merged into the caller's result.
        /// </summary>
        private static void ApplyOperationRights(FilterBase filter, Dictionary<OperationPriceKey, OperationPrice> operationPrices, ConnectBase connect)
        {
            if (filter?.ApplyRights == true && operationPrices?.Count > 0)
            {
                var businessResult = new BusinessResult();
                var operations = OperationDalService.LoadOperations(new OperationFilter { ApplyRights = true}, businessResult, connect as Connect);
                if (operations != null && operations.Any())
                {
                    var operationIds = operations.Select(op => op.Id);
                    // ToList copies the entries to remove before any removal, because removing
                    // from a Dictionary while enumerating it throws InvalidOperationException.
                    // Example: entries for operations A, B and C, with rights on A and C only,
                    // leave the keys for A and C.
                    foreach (var operationPrice in operationPrices.Where(item => !operationIds.Contains(item.Key.OperationId)).ToList())
                    {
                        operationPrices.Remove(operationPrice.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Builds price-less entries that hold only ids, names and the economic item. The price and
        /// piece-work fields keep the OperationPrice defaults. HarvestYearId is set to the filter's
        /// current year for every row, including operations found only through previous-year
        /// actions. A null reader adds nothing.
        /// </summary>
        private static void ReadAndInitializeToCurrentHarvestYear(FilterBase filter, DataAccessReaderResult dataReader, BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> brOpePrices)
        {
            if (dataReader != null)
            {
                while (dataReader.Read())
                {
                    OperationPrice operationPrice = new OperationPrice();
                    operationPrice.OperationId = dataReader.GetGuidValue("OperationId");
                    operationPrice.FarmGroupId = dataReader.GetGuidValue("FarmGroupId");
                    operationPrice.Id = dataReader.GetGuidValue("OperationPriceId");
                    // EconomicItemId falls back to the fixed GUID when the column is null. This is
                    // the case for pairs that the left join in LoadOperationsInActions did not
                    // match to any price row.
                    operationPrice.EconomicItemId = dataReader.GetValue<Guid>("EconomicItemId", new Guid("46C25E22-7B75-4E98-867B-6A960F358879"));
                    operationPrice.HarvestYearId = filter.DefaultFilterSettings.HarvestYearId;
                    operationPrice.FarmGroupName = dataReader.GetValue<string>("FarmGroupName", "");
                    operationPrice.OperationName = dataReader.GetValue<string>("OperationName", "");
                    operationPrice.CategoryName = dataReader.GetValue<string>("CategoryName", "");

                    var key = new OperationPriceKey()
                    {
                        OperationId = operationPrice.OperationId,
                        FarmGroupId = operationPrice.FarmGroupId
                    };

                    // The first row per key wins. Later duplicates, and keys already added by an
                    // earlier query into the same dictionary, are ignored.
                    if (!brOpePrices.Value.ContainsKey(key))
                        brOpePrices.Value.Add(key, operationPrice);
                }
            }
        }
        /// <summary>
        /// Maps full price rows for LoadOperationsWithPrices and LoadAllOperations. The column
        /// names read here must match the aliases that both SELECT statements produce. Every entry
        /// is stamped with the harvestYearId passed in, not with a value read from the row.
        /// </summary>
        private static void ReadAndInitialize(Guid harvestYearId, DataAccessReaderResult dataReader, Unit plotUnit, Dictionary<Guid, decimal> unitUsage, BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> brOpePrices)
        {
            const int MIN_PER_HOUR = 60;

            if (dataReader != null)
            {
                while (dataReader.Read())
                {
                    OperationPrice operationPrice = new OperationPrice();
                    operationPrice.Id = dataReader.GetGuidValue("OperationPriceId");
                    operationPrice.OperationId = dataReader.GetGuidValue("OperationId");
                    operationPrice.FarmGroupId = dataReader.GetGuidValue("FarmGroupId");
                    // The stored surface price goes through ConvertFromDenominatorReferenceUnit
                    // with the plot surface unit id and the economic conversion table.
                    // AddCmdParameters uses ConvertFromReferenceUnit on the write side, so a
                    // change to one side should be checked against the other.
                    operationPrice.SurfacePrice = UnitHelper.ConvertFromDenominatorReferenceUnit(plotUnit.Id, dataReader.GetNullableValue<decimal>("SurfacePrice"), unitUsage);
                    // HourlyPrice is read raw and multiplied by 60 just below. A stored 0.5
                    // becomes 30 in the object, and AddCmdParameters divides by 60 again, so
                    // writing 30 back stores 0.5.
                    operationPrice.HourlyPrice = dataReader.GetNullableValue<decimal>("HourlyPrice");
                    operationPrice.EconomicItemId = dataReader.GetValue<Guid>("EconomicItemId", new Guid("46C25E22-7B75-4E98-867B-6A960F358879"));
                    operationPrice.HarvestYearId = harvestYearId;
                    operationPrice.FarmGroupName = dataReader.GetValue<string>("FarmGroupName", "");
                    operationPrice.OperationName = dataReader.GetValue<string>("OperationName", "");
                    operationPrice.CategoryName = dataReader.GetValue<string>("CategoryName", "");
                    // A null PieceWorkPayement reads as false. This happens, for example, for
                    // LoadAllOperations rows that have no price row.
                    operationPrice.PieceWorkPayement = dataReader.GetValue<bool>("PieceWorkPayement", false);
                    operationPrice.PieceWorkUnit = dataReader.GetStringValue("PieceWorkUnit");
                    operationPrice.PieceWorkPrice = dataReader.GetNullableValue<decimal>("PieceWorkPrice");

                    //Conversion du prix horaire de l'heure à la minute
                    if (operationPrice.HourlyPrice != null)
                        operationPrice.HourlyPrice = operationPrice.HourlyPrice * MIN_PER_HOUR;

                    var key = new OperationPriceKey()
                    {
                        OperationId = operationPrice.OperationId,
                        FarmGroupId = operationPrice.FarmGroupId
                    };

                    // The same first-row-wins rule applies here as in
                    // ReadAndInitializeToCurrentHarvestYear, so mixing both readers into one
                    // dictionary keeps whichever entry was added first.
                    if (!brOpePrices.Value.ContainsKey(key))
                        brOpePrices.Value.Add(key, operationPrice);
                }
            }
        }

        /// <summary>
        /// Both out parameters are always assigned before returning. If loading the plot unit
        /// fails, unitConversions is set to null and the conversions are never queried. Otherwise
        /// the result object returned by LoadUnitService is reused for the conversion call, so
        /// errors from both steps end up in the one result that is returned.
        /// </summary>
        private static BusinessResult LoadPlotUnitAndConversions(ConnectBase connect, out Unit plotUnit, out Dictionary<Guid, decimal> unitConversions)
        {
            BusinessResult businessResult = null;

            plotUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Denominator, connect, out businessResult);
            if (!businessResult.IsSuccess)
            {
                unitConversions = null;
                return businessResult;
            }

            unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.EconomicKind, connect as Connect, businessResult);
            return businessResult;
        }
        #region [Sync]

        /// <summary>
        /// Exports raw PV.OperationPrice rows for sync. Rows are filtered by the current domain,
        /// optionally by HarvestYearIds, always by FarmGroupIds, and only rows whose
        /// PieceWorkPayement is not null are kept. Unlike Load, HourlyPrice is returned as stored,
        /// without the multiplication by 60, while SurfacePrice is still converted through the plot
        /// surface unit. Rows are appended to the collection without any deduplication.
        /// </summary>
        public static BusinessResult<OperationPriceCollection> SyncLoadOperationsWithPrices(FilterBase filter, ConnectBase connect = null)
        {
            BusinessResult<OperationPriceCollection> br = new BusinessResult<OperationPriceCollection>();
            br.Value = new OperationPriceCollection();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                string sql = @"@SELECT PV.OperationPrice.Id
      ,PV.OperationPrice.FarmGroupId
      ,PV.OperationPrice.DomainId
      ,PV.OperationPrice.HarvestYearId
      ,PV.OperationPrice.OperationId
      ,PV.OperationPrice.EconomicItemId
      ,PV.OperationPrice.SurfacePrice
      ,PV.OperationPrice.HourlyPrice
      ,PV.OperationPrice.PieceWorkPayement
      ,PV.OperationPrice.PieceWorkUnit
      ,PV.OperationPrice.PieceWorkPrice
                                 @FROM  PV.OperationPrice
                                 @WHERE PV.OperationPrice.DomainId = @DomainId ";

                // The IN clause and its table parameter are added under the same condition, so the
                // SQL refers to @HarvestYearIds only when the parameter is also supplied.
                if (EnumerableHelper.IsNotNullOrEmpty(filter.SyncFilter.HarvestYearIds))
                {
                    sql += " AND PV.OperationPrice.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) ";
                }
                sql += @"  AND PV.OperationPrice.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                AND PV.OperationPrice.PieceWorkPayement IS NOT NULL ";

                Unit plotUnit;
                Dictionary<Guid, decimal> unitConversions;
                // The conversions are loaded on the session's own connection, and their result is
                // merged into br before the query runs.
                BusinessResult loadConversionUnit = LoadPlotUnitAndConversions(session.Connection, out plotUnit, out unitConversions);

                br.Merge(loadConversionUnit);

                using (DataAccessCommand dataCommand = session.CreateSqlCommand(sql))
                {
                    dataCommand.ClearParams();
                    dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());                    
                    
                    if (EnumerableHelper.IsNotNullOrEmpty(filter.SyncFilter.HarvestYearIds))
                    {
                        dataCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", filter.SyncFilter.HarvestYearIds));
                    }
                    dataCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
                    SqlQueryService.CompleteQuery(dataCommand, "PV.OperationPrice", "Id", null);

                    using (DataAccessReaderResult dataReader = dataCommand.ExecuteReader())
                    {
                        // The sync action is read once before the loop and applies to every row.
                        // For Delete, only the Id is filled, since the other fields are not read.
                        SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
                        while (dataReader.Read())
                        {
                            OperationPrice operationPrice = new OperationPrice();
                            operationPrice.Id = dataReader.GetGuidValue("Id");
                            if (syncAction != SyncAction.Delete)
                            {
                                operationPrice.OperationId = dataReader.GetGuidValue("OperationId");
                                operationPrice.FarmGroupId = dataReader.GetGuidValue("FarmGroupId");
                                operationPrice.HarvestYearId = dataReader.GetGuidValue("HarvestYearId");
                                operationPrice.EconomicItemId = dataReader.GetValue<Guid>("EconomicItemId", new Guid("46C25E22-7B75-4E98-867B-6A960F358879"));
                                operationPrice.SurfacePrice = UnitHelper.ConvertFromDenominatorReferenceUnit(plotUnit.Id,dataReader.GetNullableValue<decimal>("SurfacePrice"), unitConversions);
                                operationPrice.HourlyPrice = dataReader.GetNullableValue<decimal>("HourlyPrice");
                                operationPrice.PieceWorkPayement = dataReader.GetValue<bool>("PieceWorkPayement");
                                operationPrice.PieceWorkUnit = dataReader.GetStringValue("PieceWorkUnit");
                                operationPrice.PieceWorkPrice = dataReader.GetNullableValue<decimal>("PieceWorkPrice");
                            }
                            br.Value.Add(operationPrice);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
        /// <summary>
        /// Returns true when a price row exists for this exact farm group, harvest year and
        /// operation with PieceWorkPayement = 1. ExecuteScalar yields the first column of the first
        /// matching row, which is the row's Id, and no matching row gives null, so the method
        /// returns false. The method also returns false on failure, so callers tell a failure from
        /// a missing row by checking br.
        /// </summary>
        public static bool HasPieceWorkPaymentEnable(Guid farmGroupId, Guid harvestYearId, Guid operationId, Connect connect, BusinessResult br)
        {
            bool hasPieceWorkEnable = false;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                string sql = @"SELECT PV.OperationPrice.Id
                                 FROM  PV.OperationPrice
                                 WHERE PV.OperationPrice.DomainId = @DomainId 
AND PV.OperationPrice.FarmGroupId = @FarmGroupId
AND PV.OperationPrice.HarvestYearId = @HarvestYearId
AND PV.OperationPrice.OperationId = @OperationId
AND PV.OperationPrice.PieceWorkPayement = 1 ";

                using (DataAccessCommand dataCommand = session.CreateSqlCommand(sql))
                {
                    dataCommand.ClearParams();
                    dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataCommand.SetParam("@FarmGroupId", farmGroupId);
                    dataCommand.SetParam("@HarvestYearId", harvestYearId);
                    dataCommand.SetParam("@OperationId", operationId);

                    using (DataAccessScalarResult countResult = dataCommand.ExecuteScalar())
                    {
                        var id = countResult.CommandResultAsGuid;
                        if (id != null)
                        {
                            // An empty Guid is treated the same as no row, so hasPieceWorkEnable
                            // stays false.
                            if ((Guid)id != Guid.Empty)
                            {
                                hasPieceWorkEnable = true;
                            }
                        }
                    }
                }

                if (br.IsSuccess)
                    session.Complete();
            }

            return hasPieceWorkEnable;
        }
        #endregion

        #region [PV-9701]

        /// <summary>
        /// The inner joins keep only operations that have a current-year price row for one of the
        /// filtered farm groups. The last WHERE condition keeps only rows that carry at least one
        /// price: an hourly price, a surface price or piece-work enabled. Example: a row with
        /// HourlyPrice null, SurfacePrice null and PieceWorkPayement 0 is left out.
        /// </summary>
        private static void LoadOperationsWithPrices(FilterBase filter, Unit plotUnit, Dictionary<Guid, decimal> unitConversions, ConnectBase connect, BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> brOperationPrices)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, brOperationPrices))
            {
                // CategoryName is an SQL fragment produced by
                // SqlQueryService.GetResourceStringFromTarget from OperationKind.NameResourceId
                // and concatenated into the select list. The same pattern recurs in the two
                // queries below.
                string sql = @"SELECT OperationPrice.Id AS OperationPriceId,
                                        Operation.Id AS OperationId,
                                        OperationPrice.EconomicItemId,
                                        OperationPrice.SurfacePrice,
                                        OperationPrice.HourlyPrice,
                                        OperationPrice.PieceWorkPayement,
                                        OperationPrice.PieceWorkUnit,
                                        OperationPrice.PieceWorkPrice,
                                        Operation.Name AS OperationName,
                                        FarmGroup.Id AS FarmGroupId,
                                        FarmGroup.Name AS FarmGroupName, " + SqlQueryService.GetResourceStringFromTarget("OperationKind.NameResourceId", "CategoryName") + @" 
                                 FROM PV.Operation AS Operation
                                 INNER JOIN PV.OperationPrice AS OperationPrice ON ( Operation.DomainId = OperationPrice.DomainId
                                                                           AND Operation.Id = OperationPrice.OperationId)
                                 INNER JOIN PV_System.OperationKind AS OperationKind ON (OperationKind.Id = Operation.OperationKindId)
                                 INNER JOIN PV.FarmGroup AS FarmGroup ON (Operation.DomainId = FarmGroup.DomainId AND OperationPrice.FarmGroupId = FarmGroup.Id)
                                 WHERE Operation.DomainId = @DomainId
                                 AND OperationPrice.HarvestYearId = @HarvestYearId
                                 AND OperationPrice.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                 AND (OperationPrice.HourlyPrice IS NOT NULL OR OperationPrice.SurfacePrice IS NOT NULL OR OperationPrice.PieceWorkPayement = 1)";

                using (DataAccessCommand dataCommand = session.CreateSqlCommand(sql))
                {
                    dataCommand.ClearParams();

                    dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataCommand.SetParam("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId);
                    // The farm group ids are passed as a Guid table-valued parameter, which the
                    // query reads through IN (SELECT Id FROM @FarmGroupIds).
                    dataCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));

                    using (DataAccessReaderResult dataReader = dataCommand.ExecuteReader())
                    {
                        ReadAndInitialize(filter.DefaultFilterSettings.HarvestYearId, dataReader, plotUnit, unitConversions, brOperationPrices);
                    }
                }
                if (brOperationPrices.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Runs two statements in one batch. The first fills a table variable with the operation
        /// ids of actions on the filtered farm groups in the current or previous harvest year. The
        /// second returns each of those operations paired with each filtered farm group,
        /// left-joined to its current-year price, so pairs without a price still come back. Only
        /// ids, names and the economic item are selected, and ReadAndInitializeToCurrentHarvestYear
        /// reads them.
        /// </summary>
        private static void LoadOperationsInActions(FilterBase filter, ConnectBase connect, Guid harvestYearId, Guid? previousHarvestYearId, BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> brOperationPrices)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, brOperationPrices))
            {
                string sql = @"DECLARE @OperationIds TABLE (Id UNIQUEIDENTIFIER)
                                 INSERT INTO @OperationIds
                                 SELECT Action.OperationId
					             FROM PV.Action
					             WHERE Action.DomainId = @DomainId
                                 AND Action.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
					             AND (Action.HarvestYearId = @HarvestYearId ";

                // Each branch closes the parenthesis left open by the previous fragment and ends
                // the first statement with a semicolon. With a previous year, the condition reads
                // (Action.HarvestYearId = @HarvestYearId OR Action.HarvestYearId =
                // @PreviousHarvestYearId);.
                if (previousHarvestYearId != null)
                {
                    sql += @"OR Action.HarvestYearId = @PreviousHarvestYearId); ";
                }
                else { sql += @"); "; }

                // FarmGroup is joined on the domain only, so each operation is repeated once per
                // farm group in @FarmGroupIds, and the price join then matches that specific pair.
                // Example: 2 used operations and 3 farm groups give 6 rows. An operation id that
                // appears in many actions still yields one row per farm group, because the table
                // variable is used only through IN.
                sql += @"SELECT OperationPrice.Id AS OperationPriceId,
                                  Operation.Id AS OperationId,
                                  OperationPrice.EconomicItemId,
                                  Operation.Name AS OperationName,
                                  FarmGroup.Id AS FarmGroupId,
                                  FarmGroup.Name AS FarmGroupName, " + SqlQueryService.GetResourceStringFromTarget("OperationKind.NameResourceId", "CategoryName") + @" 
                           FROM PV.Operation AS Operation
                           INNER JOIN PV_System.OperationKind AS OperationKind ON (OperationKind.Id = Operation.OperationKindId)
                           INNER JOIN PV.FarmGroup AS FarmGroup ON (Operation.DomainId = FarmGroup.DomainId)                    
                           LEFT OUTER JOIN PV.OperationPrice AS OperationPrice ON (Operation.DomainId = OperationPrice.DomainId
											                                       AND Operation.Id = OperationPrice.OperationId
											                                       AND FarmGroup.Id = OperationPrice.FarmGroupId
                                                                                   AND OperationPrice.HarvestYearId = @HarvestYearId)
                           WHERE Operation.DomainId = @DomainId
                           AND FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)
                           AND Operation.Id IN (SELECT Id FROM @OperationIds)
                           ";

                using (DataAccessCommand dataCommand = session.CreateSqlCommand(sql))
                {
                    dataCommand.ClearParams();

                    dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataCommand.SetParam("@HarvestYearId", harvestYearId);
                    // @PreviousHarvestYearId is set under the same condition that added it to the
                    // SQL, so the parameter and the query text always agree.
                    if (previousHarvestYearId.HasValue) 
                    {
                        dataCommand.SetParam("@PreviousHarvestYearId", previousHarvestYearId.Value);
                    }
                    dataCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));

                    using (DataAccessReaderResult dataReader = dataCommand.ExecuteReader())
                    {
                        ReadAndInitializeToCurrentHarvestYear(filter, dataReader, brOperationPrices);
                    }
                }
                if (brOperationPrices.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Returns every operation of the domain whose OperationKindId is not 10, paired with each
        /// filtered farm group and left-joined to the current-year price. Load therefore gets one
        /// entry for every such combination, and pairs without a price come back with null prices
        /// and the fallback economic item. Example: 4 eligible operations and 2 farm groups give 8
        /// entries.
        /// </summary>
        private static void LoadAllOperations(FilterBase filter, Unit plotUnit, Dictionary<Guid, decimal> unitConversions, ConnectBase connect, BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> brOpePrices)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, brOpePrices))
            {
                string sql = @"SELECT OperationPrice.Id AS OperationPriceId,
                                        Operation.Id AS operationId,
                                        OperationPrice.EconomicItemId,
                                        OperationPrice.SurfacePrice,
                                        OperationPrice.HourlyPrice,
                                        OperationPrice.PieceWorkPayement,
                                        OperationPrice.PieceWorkUnit,
                                        OperationPrice.PieceWorkPrice,
                                        Operation.Name AS operationName,
                                        FarmGroup.Id AS FarmGroupId,
                                        FarmGroup.Name AS farmGroupName, " + SqlQueryService.GetResourceStringFromTarget("OperationKind.NameResourceId", "CategoryName") + @" 
                                 FROM PV.Operation AS Operation
                                 INNER JOIN PV_System.OperationKind AS OperationKind ON (OperationKind.Id = Operation.OperationKindId)
                                 INNER JOIN PV.FarmGroup AS FarmGroup ON (Operation.DomainId = FarmGroup.DomainId)
                                 LEFT OUTER JOIN PV.OperationPrice AS OperationPrice ON (Operation.DomainId = OperationPrice.DomainId
                                                                                         AND Operation.Id = OperationPrice.OperationId
                                                                                         AND OperationPrice.FarmGroupId = FarmGroup.Id
                                                                                         AND OperationPrice.HarvestYearId = @HarvestYearId)
                                 WHERE Operation.DomainId = @DomainId
                                 AND Operation.OperationKindId <> 10
                                 AND FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds)";

                using (DataAccessCommand dataCommand = session.CreateSqlCommand(sql))
                {
                    dataCommand.ClearParams();

                    dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataCommand.SetParam("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId);
                    dataCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));

                    using (DataAccessReaderResult dataReader = dataCommand.ExecuteReader())
                    {
                        ReadAndInitialize(filter.DefaultFilterSettings.HarvestYearId, dataReader, plotUnit, unitConversions, brOpePrices);
                    }
                }
                if (brOpePrices.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Inserts new price rows. It first asks which FarmGroupIds of the collection exist in
        /// PV.FarmGroup, and prices of any other farm group are skipped without a record in
        /// businessResult. It opens its own session on the connection it is given, and Update
        /// passes its session's connection. It stops at the first failing insert and returns
        /// without completing that session.
        /// </summary>
        private static void Add(OperationPriceCollection operationPrices, Unit plotUnit, Dictionary<Guid, decimal> unitConversions, ConnectBase connect, BusinessResult businessResult)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerOperationPrice>(connect, businessResult))
            {
                List<Guid> existingFarmGroupIds = new CommonRuleService().GetExistingIds(new List<Guid>(operationPrices.Select(item => item.FarmGroupId)), "PV.FarmGroup", "Id", session.Connection as Connect, businessResult);
                if (!businessResult.IsSuccess)
                    return;

                string sql = @"INSERT INTO PV.OperationPrice
        (Id, FarmGroupId, DomainId, OperationId, EconomicItemId, HarvestYearId, SurfacePrice, HourlyPrice, PieceWorkPayement, PieceWorkUnit, PieceWorkPrice)
VALUES (@Id,@FarmGroupId,@DomainId,@OperationId,@EconomicItemId,@HarvestYearId,@SurfacePrice,@HourlyPrice,@PieceWorkPayement,@PieceWorkUnit,@PieceWorkPrice);";
                // Each price gets its own command. AddCmdParameters clears and sets all
                // parameters, including a new Id when the price has none.
                foreach (OperationPrice operationPrice in operationPrices.Where(item => existingFarmGroupIds.Contains(item.FarmGroupId)))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                    {
                        AddCmdParameters(cmd, operationPrice, plotUnit, unitConversions);
                        cmd.ExecuteNonQuery();
                    }

                    if (!businessResult.IsSuccess)
                        return;
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Performs an update-or-insert. For each non-null price it runs an UPDATE keyed by domain,
        /// farm group, harvest year and operation, and collects the prices that matched no row for
        /// insertion through Add. It then invalidates economic results for every distinct farm
        /// group and harvest year pair in the input collection. Example: P1 with an existing row
        /// and P2 without one gives one update, one insert and one invalidation call covering both.
        /// </summary>
        public static BusinessResult Update(OperationPriceCollection operationPrices, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(operationPrices, "operationPrices");
           
            BusinessResult businessResult = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerOperationPrice>(connect, businessResult))
            {
                Unit plotUnit;
                Dictionary<Guid, decimal> unitConversions;
                // The unit conversions are loaded inside the session, so every write in this call
                // converts SurfacePrice with the same table.
                businessResult.Merge(LoadPlotUnitAndConversions(session.Connection, out plotUnit, out unitConversions));
                if (!businessResult.IsSuccess)
                    return businessResult;

                string sql = @"UPDATE PV.OperationPrice 
                                                SET PV.OperationPrice.EconomicItemId = @EconomicItemId
                                                   ,PV.OperationPrice.SurfacePrice = @SurfacePrice
                                                   ,PV.OperationPrice.HourlyPrice = @HourlyPrice
                                                   ,PV.OperationPrice.PieceWorkPayement = @PieceWorkPayement
                                                   ,PV.OperationPrice.PieceWorkUnit = @PieceWorkUnit
                                                   ,PV.OperationPrice.PieceWorkPrice = @PieceWorkPrice
                                              WHERE PV.OperationPrice.DomainId = @DomainId 
                                                AND PV.OperationPrice.FarmGroupId = @FarmGroupId
                                                AND PV.OperationPrice.HarvestYearId = @HarvestYearId
                                                AND PV.OperationPrice.OperationId = @OperationId;";
                OperationPriceCollection collection = new OperationPriceCollection();
                foreach (OperationPrice operationPrice in operationPrices)
                {
                    if (operationPrice != null)
                    {
                        using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                        {
                            AddCmdParameters(cmd, operationPrice, plotUnit, unitConversions);
                            // A result of 0 from the UPDATE means no stored row had that key, so
                            // the price is queued for insertion instead.
                            if (cmd.ExecuteNonQuery().CommandResult == 0)
                            {
                                collection.Add(operationPrice);
                            }
                        }

                        if (!businessResult.IsSuccess)
                            return businessResult;
                    }
                }

                if (collection.Any())
                    Add(collection, plotUnit, unitConversions, session.Connection as Connect, businessResult);
                if (!businessResult.IsSuccess)
                    return businessResult;

                // Invalidation runs in the same session, after all updates and inserts. A failure
                // there also prevents Complete.
                InvalidateEconomic(operationPrices, session.Connection, businessResult);

                if (businessResult.IsSuccess)
                    session.Complete();
            }

            return businessResult;

        }

        private static void AddCmdParameters(DataAccessCommand cmd, OperationPrice operationPrice, Unit plotUnit, Dictionary<Guid, decimal> unitConversions) 
        {
            const int MIN_PER_HOUR = 60;

            decimal? hourlyPrice = operationPrice.HourlyPrice;
            if (hourlyPrice != null)
                hourlyPrice = hourlyPrice / MIN_PER_HOUR;

            cmd.Parameters.Clear();

            // An existing Id is kept, otherwise a new Guid is generated. The Id only matters for
            // an INSERT, because the UPDATE matches on the composite key.
            cmd.SetParam("@Id", !GuidHelper.IsNullOrEmpty(operationPrice.Id) ? (Guid)operationPrice.Id : Guid.NewGuid());
            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
            cmd.SetParam("@FarmGroupId", operationPrice.FarmGroupId);
            cmd.SetParam("@OperationId", operationPrice.OperationId);
            cmd.SetParam("@HarvestYearId", operationPrice.HarvestYearId);
            cmd.SetParam("@HourlyPrice", hourlyPrice);
            // SurfacePrice is converted with ConvertFromReferenceUnit before storage, while the
            // readers use ConvertFromDenominatorReferenceUnit.
            cmd.SetParam("@SurfacePrice", UnitHelper.ConvertFromReferenceUnit(plotUnit.Id,operationPrice.SurfacePrice, unitConversions));
            cmd.SetParam("@EconomicItemId", operationPrice.EconomicItemId);
            cmd.SetParam("@PieceWorkPayement", operationPrice.PieceWorkPayement);
            cmd.SetParam("@PieceWorkUnit", operationPrice.PieceWorkUnit);
            cmd.SetParam("@PieceWorkPrice", operationPrice.PieceWorkPrice);
            
            //Synchro
            SyncSqlQueryService.UseContextInQuery(SyncConcept.OperationPrice, cmd);
        }

        /// <summary>
        /// Copies prices from the previous harvest year into the current one for the filtered farm
        /// groups. It selects previous-year rows whose current-year counterpart lacks a price type
        /// that the previous row has, and ISNULL keeps any current value while filling gaps from
        /// the previous year. Example: previous HourlyPrice 0.5 and SurfacePrice 10, current
        /// SurfacePrice 12 and no HourlyPrice, gives a row with SurfacePrice 12 and HourlyPrice
        /// 0.5. The session completes when there are no violations, not on IsSuccess.
        /// </summary>
        public static BusinessResult Retrieve(DefaultFilterSettings defaultFilterSettings, Guid previousHarvestYearId, ConnectBase connect)
        {
            const int MIN_PER_HOUR = 60;

            ParameterHelper.CheckNullParameter(defaultFilterSettings, "defaultFilterSettings");
            ParameterHelper.CheckNullParameter(previousHarvestYearId, "previousHarvestYearId");

            BusinessResult businessResult = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerOperationPrice>(connect, businessResult))
            {
                string sql = @"SELECT PV.OperationPrice.FarmGroupId,
                                                  PV.OperationPrice.OperationId,
                                                  (ISNULL(NextOperationPrice.SurfacePrice, PV.OperationPrice.SurfacePrice)) as SurfacePrice,
                                                  (ISNULL(NextOperationPrice.HourlyPrice, PV.OperationPrice.HourlyPrice)) as HourlyPrice,
                                                  (ISNULL(NextOperationPrice.PieceWorkPayement, PV.OperationPrice.PieceWorkPayement)) as PieceWorkPayement,
                                                  (ISNULL(NextOperationPrice.PieceWorkUnit, PV.OperationPrice.PieceWorkUnit)) as PieceWorkUnit,
                                                  (ISNULL(NextOperationPrice.PieceWorkPrice, PV.OperationPrice.PieceWorkPrice)) as PieceWorkPrice,
                                                  PV.OperationPrice.EconomicItemId
                                            FROM PV.OperationPrice
                                            LEFT OUTER JOIN PV.OperationPrice NextOperationPrice ON (NextOperationPrice.OperationId = PV.OperationPrice.OperationId 
                                                                                                 AND NextOperationPrice.FarmGroupId = PV.OperationPrice.FarmGroupId 
                                                                                                 AND NextOperationPrice.DomainId = PV.OperationPrice.DomainId
                                                                                                 AND NextOperationPrice.HarvestYearId = @HarvestYearId)
                                            WHERE   PV.OperationPrice.HarvestYearId = @PreviousHarvestYearId
                                            AND PV.OperationPrice.DomainId = @DomainId
                                            AND PV.OperationPrice.FarmGroupId in (SELECT Id FROM @FarmGroupIds)
                                            AND ((NextOperationPrice.HourlyPrice Is Null and PV.OperationPrice.HourlyPrice Is Not Null)
			                                    OR (NextOperationPrice.SurfacePrice Is Null and PV.OperationPrice.SurfacePrice Is Not Null)
                                                OR (NextOperationPrice.PieceWorkPayement Is Null and PV.OperationPrice.PieceWorkPayement = 1))
                                            ";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Clear();

                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@HarvestYearId", defaultFilterSettings.HarvestYearId);
                    cmd.SetParam("@PreviousHarvestYearId", previousHarvestYearId);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", defaultFilterSettings.FarmGroupIds));

                    BusinessResult brConv = new BusinessResult();
                    // The conversion table and the plot unit are loaded on the session's
                    // connection, each into brConv, and both are merged into businessResult.
                    Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.EconomicKind, session.Connection as Connect, brConv);
                    businessResult.Merge(brConv);

                    Unit plotUnit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Denominator, session.Connection as Connect, out brConv);
                    businessResult.Merge(brConv);

                    OperationPriceCollection collection = new OperationPriceCollection();
                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        collection.Clear();
                        while (dataReader.Read())
                        {
                            OperationPrice operationPrice = new OperationPrice();
                            operationPrice.FarmGroupId = dataReader.GetGuidValue("FarmGroupId");
                            operationPrice.OperationId = dataReader.GetGuidValue("OperationId");
                            // The surface price is converted the same way as in ReadAndInitialize,
                            // because Update converts it back on write.
                            operationPrice.SurfacePrice = UnitHelper.ConvertFromDenominatorReferenceUnit(plotUnit.Id, dataReader.GetNullableValue<decimal>("SurfacePrice"), unitConversions);
                            // HourlyPrice is multiplied by 60 below because Update divides by 60
                            // through AddCmdParameters. A previous-year 0.5 becomes 30 here and is
                            // stored again as 0.5.
                            operationPrice.HourlyPrice = dataReader.GetNullableValue<decimal>("HourlyPrice");
                            // EconomicItemId comes from the previous-year row and has no fallback
                            // here.
                            operationPrice.EconomicItemId = dataReader.GetGuidValue("EconomicItemId");
                            // HarvestYearId is set to the current year so that Update targets
                            // current-year rows rather than the previous-year rows that were read.
                            operationPrice.HarvestYearId = defaultFilterSettings.HarvestYearId;
                            operationPrice.PieceWorkPayement = dataReader.GetValue<bool>("PieceWorkPayement");
                            operationPrice.PieceWorkUnit = dataReader.GetStringValue("PieceWorkUnit");
                            operationPrice.PieceWorkPrice = dataReader.GetNullableValue<decimal>("PieceWorkPrice");

                            //Conversion du prix horaire de l'heure à la minute
                            if (operationPrice.HourlyPrice != null)
                                operationPrice.HourlyPrice = operationPrice.HourlyPrice * MIN_PER_HOUR;

                            collection.Add(operationPrice);
                        }
                    }

                    if (collection.Any())
                    {
                        // Update runs on this session's connection. A current-year row that exists
                        // is updated with the merged values, and otherwise Update inserts one with
                        // a new Id, since Id is left unset here.
                        businessResult.Merge(Update(collection, session.Connection as Connect));
                    }

                    if (!businessResult.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Invalidates economic results for the distinct farm group and harvest year pairs of the
        /// given prices. Tuple&lt;Guid, Guid&gt; compares by value, so Distinct removes repeated
        /// pairs. Example: three prices, two in farm group F and year Y and one in F and year Z,
        /// give the pairs (F, Y) and (F, Z). The query reads only the parameter table, not
        /// PV.OperationPrice, so it gives the same pairs whether it runs before or after the
        /// writes.
        /// </summary>
        public static void InvalidateEconomic(IEnumerable<OperationPrice> operationPrices, ConnectBase conn, BusinessResult br)
        {
            string sql = @"
SELECT OP.Value1 AS FarmGroupId, OP.Value2 AS HarvestYearId
FROM @OperationPricesFgHyIds OP
";
            var parameters = new List<SqlParameter>();
            parameters.Add(SqlQueryService.CreateNListParameter("@OperationPricesFgHyIds", operationPrices.Select(item => Tuple.Create(item.FarmGroupId, item.HarvestYearId)).Distinct().ToList()));
            EconomicDalService.InvalidateEconomicFarmGroups(sql, true, parameters, conn, br);
        }

        /// <summary>
        /// Looks up the farm group and harvest year pairs of the given price ids in
        /// PV.OperationPrice, so only rows that still exist contribute. Delete calls it before its
        /// DELETE for that reason. Ids that no longer exist add nothing.
        /// </summary>
        public static void InvalidateEconomic(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            string sql = @"
SELECT DISTINCT PV.OperationPrice.HarvestYearId, PV.OperationPrice.FarmGroupId
FROM PV.OperationPrice
WHERE PV.OperationPrice.DomainId = @DomainId AND PV.OperationPrice.Id IN (SELECT Id FROM @Ids)
";
            var parameters = new List<SqlParameter>();
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
            EconomicDalService.InvalidateEconomicFarmGroups(sql, true, parameters, conn, br);
        }

        /// <summary>
        /// An empty id list opens no session and returns a fresh BusinessResult. Otherwise the
        /// invalidation and the DELETE share one session, with the invalidation first so that its
        /// lookup still finds the rows. The sync context is attached to the DELETE command.
        /// </summary>
        public static BusinessResult Delete(List<Guid> operationPriceIds, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(operationPriceIds, "operationPriceIds");

            string sql;
            BusinessResult businessResult = new BusinessResult();

            if (operationPriceIds.Any())
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandlerOperationPrice>(connect, businessResult))
                {
                    InvalidateEconomic(operationPriceIds, session.Connection, businessResult);

                    sql = @"DELETE PV.OperationPrice 
													FROM PV.OperationPrice 
													WHERE PV.OperationPrice.Id in (SELECT Id FROM @Ids)
													AND PV.OperationPrice.DomainId = @DomainId;";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                    {
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", operationPriceIds));
                        //Synchro
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.OperationPrice, cmd);
                        cmd.ExecuteNonQuery();
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Deletes the rows whose column named by concept, "Id" by default, holds one of the given
        /// ids. The name is wrapped in brackets with any closing bracket doubled, following T-SQL
        /// delimited identifier rules, so Farm]Id becomes [Farm]]Id]. Unlike Delete, no economic
        /// invalidation is run here.
        /// </summary>
        public static BusinessResult DeleteFromConcept(List<Guid> conceptIds, string concept = "Id", ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(conceptIds, "conceptIds");

            BusinessResult businessResult = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerOperationPrice>(connect, businessResult))
            {
                string sql = @" DELETE FROM PV.OperationPrice
                                        WHERE PV.OperationPrice.{0} IN (SELECT Id FROM @ConceptIds) 
                                        AND PV.OperationPrice.DomainId = @DomainId;";

                sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, sql, "[" + (concept ?? string.Empty).Replace("]", "]]") + "]");

                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ConceptIds", conceptIds));
                    //Synchro
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.OperationPrice, cmd);
                    cmd.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Maps each operation id to the economic item of its price for the given farm group and
        /// harvest year. The IS NULL alternatives in the WHERE clause let an operation with no
        /// price row at all still come back. In that case its EconomicItemId is null and is
        /// replaced by the Guid parsed from the string value of
        /// MainEconomicItemKind.NullEconomicItem. Ids absent from PV.Operation in this domain are
        /// not in the result.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, Guid>> GetEconomicItemIds(List<Guid> operationIds, Guid farmGroupId, Guid harvestYearId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(operationIds, "operationIds");
            ParameterHelper.CheckNullParameter(farmGroupId, "farmGroupId");
            ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");

            BusinessResult<Dictionary<Guid, Guid>> brEconomicItemIds = new BusinessResult<Dictionary<Guid, Guid>>();
            Dictionary<Guid, Guid> economicItemIds;

            string sql = "";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, brEconomicItemIds))
            {
                sql = @"   SELECT O.Id, OP.EconomicItemId 
                                            FROM PV.Operation AS O
                                            LEFT OUTER JOIN PV.OperationPrice AS OP 
                                                ON (OP.OperationId = O.Id
                                                AND OP.DomainId = O.DomainId)
                                            WHERE O.Id IN (SELECT Id FROM @OperationIds)
                                                AND O.DomainId = @DomainId
                                                AND (OP.HarvestYearId = @HarvestYearId OR OP.HarvestYearId IS NULL)
                                                AND (OP.FarmGroupId = @FarmGroupId OR OP.FarmGroupId IS NULL);";
                using (DataAccessCommand dataCommand = session.CreateSqlCommand(sql))
                {
                    dataCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dataCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OperationIds", operationIds));
                    dataCommand.SetParam("@HarvestYearId", harvestYearId);
                    dataCommand.SetParam("@FarmGroupId", farmGroupId);

                    using (DataAccessReaderResult dataReader = dataCommand.ExecuteReader())
                    {
                        economicItemIds = new Dictionary<Guid, Guid>();

                        while (dataReader.Read())
                        {
                            Guid operation = dataReader.GetGuidValue("Id");
                            Guid economicItem = dataReader.GetValue<Guid>("EconomicItemId", Guid.Parse(EnumHelperPV.StringValueOf(MainEconomicItemKind.NullEconomicItem)));
                            economicItemIds.Add(operation,economicItem);
                        }
                    }
                }

                if (brEconomicItemIds.IsSuccess)
                {
                    session.Complete();
                }
            }
            // The dictionary is attached to the result after the session has been disposed,
            // whether or not the session was completed.
            brEconomicItemIds.Value = economicItemIds;

            return brEconomicItemIds;
        }


        #endregion
    }
}

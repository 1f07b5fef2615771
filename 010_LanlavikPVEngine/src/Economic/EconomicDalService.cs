/*
 * Reads and writes the PV economic tables for the current domain. The PV.EconomicValidation rows
 * record whether a farm's economic figures are current for a harvest year, a supply cost kind and
 * a harvest price kind. The Invalidate methods set IsUpdated to 0 and ValidateEconomic sets it
 * back to 1. GetInvalidHarvestYearFarmIds reads the pairs still at 0 or with no row, so callers
 * can recompute only those. Other methods save and reload per-support economic item values, clear
 * PV.SupplyPrice flags and list the supplies used by actions and supply entries. Each query runs
 * in its own DataAccessSession, is scoped by domain id, and completes that session only while the
 * BusinessResult reports success.
 */
using System.Transactions;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient.Server;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Margin;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using System.Linq;
using Lanlavik.PV.Engine.Economic.Utility;

namespace Lanlavik.PV.Engine.Economic
{
    public static class EconomicDalService
    {
        /// <summary>
        /// Overload that always matches on harvest year as well, so the caller's query must return
        /// both FarmGroupId and HarvestYearId.
        /// </summary>
        public static void InvalidateEconomicFarmGroups(string query, IList<SqlParameter> parameters, ConnectBase conn, BusinessResult br)
        {
            // Without the flag, the query returns HarvestYearId with FarmGroupId (the farm group and harvest year pairs).
            InvalidateEconomicFarmGroups(query, true, parameters, conn, br);
        }

        /// <summary>
        /// Sets IsUpdated=0 on every validation row whose farm belongs to a farm group returned by
        /// the caller's query, using PV.Farm to map each group to its farms. Supply cost kind and
        /// harvest price kind are not filtered, so all of a farm's kinds are cleared together.
        /// Example: T yields group G with year H and G holds farms F1 and F2, so the F1/H and F2/H
        /// rows are cleared. With the flag off, every harvest year of F1 and F2 is cleared.
        /// </summary>
        public static void InvalidateEconomicFarmGroups(string query, bool whereOnlyOnHarvestYearId, IList<SqlParameter> parameters, ConnectBase conn, BusinessResult br)
        {
            // The caller's query becomes the CTE T, so it must return a FarmGroupId column, plus
            // HarvestYearId when whereOnlyOnHarvestYearId is true. Its parameters are added after
            // @DomainId, so the query must not declare @DomainId itself.
            string EconomicFarmGroupValidationUpdateQuery = string.Format(CultureInfo.InvariantCulture, @"
WITH T AS (
{0}
)
UPDATE PV.EconomicValidation
SET IsUpdated=0
FROM PV.EconomicValidation
    INNER JOIN PV.Farm ON PV.EconomicValidation.DomainId = PV.Farm.DomainId AND PV.EconomicValidation.FarmId = PV.Farm.FarmId
    INNER JOIN T ON PV.Farm.FarmGroupId = T.FarmGroupId {1}
WHERE 
    PV.EconomicValidation.DomainId = @DomainId
",
                query,
                whereOnlyOnHarvestYearId ? "AND PV.EconomicValidation.HarvestYearId = T.HarvestYearId" : string.Empty
            );
            // The session is completed only if br still reports success after the update, so a
            // failure recorded in br leaves it uncompleted.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(conn, br))
            using (DataAccessCommand cmdSql = session.CreateSqlCommand(EconomicFarmGroupValidationUpdateQuery))
            {
                cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The caller's parameters are attached as given, so their names must match the
                // ones used in the query text.
                foreach (SqlParameter queryParameter in parameters)
                {
                    cmdSql.Parameters.Add(queryParameter);
                }
                cmdSql.ExecuteNonQuery();
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }


        /// <summary>
        /// Same invalidation as InvalidateEconomicFarmGroups, but the caller's query yields farm
        /// ids directly, so there is no join through PV.Farm. The query becomes the CTE T and must
        /// return FarmId, plus HarvestYearId when haveHarvestYearIdColumn is true. When the flag is
        /// false, every harvest year of each returned farm is cleared, for all kinds.
        /// </summary>
        public static void InvalidateEconomicFarms(string query, bool haveHarvestYearIdColumn, IList<SqlParameter> queryParameters, ConnectBase conn, BusinessResult br)
        {
            // Placeholder {1} adds the harvest year match to the join only when the query supplies
            // that column; the text is formatted with the invariant culture.
            string EconomicFarmValidationUpdateQuery = string.Format(CultureInfo.InvariantCulture, @"
WITH T AS (
{0}
)
UPDATE PV.EconomicValidation
SET IsUpdated=0
FROM PV.EconomicValidation
    INNER JOIN T ON PV.EconomicValidation.FarmId = T.FarmId {1}
WHERE 
    PV.EconomicValidation.DomainId = @DomainId
",
            query,
            haveHarvestYearIdColumn ? "AND PV.EconomicValidation.HarvestYearId = T.HarvestYearId" : string.Empty
            );
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(conn, br))
            using (DataAccessCommand cmdSql = session.CreateSqlCommand(EconomicFarmValidationUpdateQuery))
            {
                // @DomainId is added before the caller's parameters, so the caller's query must
                // not bring its own @DomainId.
                cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                foreach (SqlParameter queryParameter in queryParameters)
                {
                    cmdSql.Parameters.Add(queryParameter);
                }
                cmdSql.ExecuteNonQuery();
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Marks each given farm as current for one harvest year and one supply cost/harvest price
        /// kind pair. It inserts the validation row with IsUpdated=1 when none exists yet, and sets
        /// the flag back to 1 on an existing row. GetInvalidHarvestYearFarmIds then no longer
        /// returns that pair.
        /// </summary>
        public static void ValidateEconomic(Guid harvestYearId, IList<Guid> farmIds, SupplyCostKind supplyCostKind, HarvestPriceKind harvestPriceKind, ConnectBase conn, BusinessResult br)
        {
            // An empty list returns before any session is opened, so no query runs.
            if (farmIds.Count == 0)
            {
                return;
            }
            // The MERGE source has one row per id in @FarmIds, and the kind ids are matched only
            // in the ON clause. Farm ids should be distinct: when a row already exists, a repeated
            // id makes the MERGE update the same target row twice, which SQL Server rejects.
            const string EconomicValidationInsertQuery = @"
MERGE INTO PV.EconomicValidation Dst
USING (
    SELECT
        @DomainId AS DomainId,
        @HarvestYearId AS HarvestYearId,
        FarmIds.Id AS FarmId
    FROM @FarmIds FarmIds
    ) Src
ON Dst.DomainId = Src.DomainId AND Dst.HarvestYearId = Src.HarvestYearId AND Dst.FarmId = Src.FarmId AND Dst.SupplyCostKindId = @SupplyCostKindId AND Dst.HarvestPriceKindId = @HarvestPriceKindId
WHEN NOT MATCHED THEN INSERT (DomainId, HarvestYearId, FarmId, SupplyCostKindId, HarvestPriceKindId, IsUpdated) VALUES (Src.DomainId, Src.HarvestYearId, Src.FarmId, @SupplyCostKindId, @HarvestPriceKindId, 1)
WHEN MATCHED THEN UPDATE SET IsUpdated=1
;";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(conn, br))
            using (DataAccessCommand cmdSql = session.CreateSqlCommand(EconomicValidationInsertQuery))
            {
                cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdSql.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                // The enums are sent as their numeric ids: SupplyCostKindId as int and
                // HarvestPriceKindId as smallint, the same types used by the other queries here.
                cmdSql.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCostKindId", (int)supplyCostKind));
                cmdSql.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HarvestPriceKindId", (short)harvestPriceKind));
                cmdSql.ExecuteNonQuery();
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Returns (HarvestYearId, FarmId) pairs, in that tuple order, for every farm and harvest
        /// year that has a plot on one of the given supports and is not current for the given
        /// kinds. A pair is not current when its validation row is missing or has IsUpdated=0: the
        /// LEFT OUTER JOIN leaves the columns null for a missing row, and ISNULL turns that null
        /// into 0. Example: plots on support S in farms F1 and F2 for year H, with only F1/H
        /// validated, yield just (H, F2).
        /// </summary>
        public static List<Tuple<Guid, Guid>> GetInvalidHarvestYearFarmIds(IEnumerable<Guid> supportIds, SupplyCostKind supplyCostKind, HarvestPriceKind harvestPriceKind, ConnectBase conn, BusinessResult br)
        {
            // DISTINCT keeps one row per harvest year and farm even when several plots on the
            // supports share them, so no pair is returned twice.
            const string GetInvalidHarvestYearFarmIdsQuery = @"
SELECT PlotHyFarmIds.HarvestYearId, PlotHyFarmIds.FarmId
FROM (
    SELECT DISTINCT PV.Plot.HarvestYearId, PV.Plot.FarmId
    FROM PV.Plot
    WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.SupportId IN (SELECT Id FROM @SupportIds)
    ) PlotHyFarmIds
    LEFT OUTER JOIN PV.EconomicValidation ON 
        PV.EconomicValidation.DomainId = @DomainId
        AND PV.EconomicValidation.HarvestYearId = PlotHyFarmIds.HarvestYearId
        AND PV.EconomicValidation.FarmId = PlotHyFarmIds.FarmId
        AND PV.EconomicValidation.SupplyCostKindId = @SupplyCostKindId
        AND PV.EconomicValidation.HarvestPriceKindId = @HarvestPriceKindId
WHERE ISNULL(PV.EconomicValidation.IsUpdated, 0) = 0
;";
            List<Tuple<Guid, Guid>> result = new();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(conn, br))
            using (DataAccessCommand cmdSql = session.CreateSqlCommand(GetInvalidHarvestYearFarmIdsQuery))
            {
                cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdSql.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCostKindId", (int)supplyCostKind));
                cmdSql.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HarvestPriceKindId", (short)harvestPriceKind));
                cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                using (var dr = cmdSql.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The columns are read by position: 0 is HarvestYearId and 1 is FarmId.
                        result.Add(Tuple.Create(dr.GetGuid(0), dr.GetGuid(1)));
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the given farms' validation rows for every harvest year and kind. Until
        /// ValidateEconomic writes new rows, GetInvalidHarvestYearFarmIds reports those farms as
        /// not current.
        /// </summary>
        public static void DeleteEconomicValidationFromFarms(IEnumerable<Guid> farmIds, ConnectBase conn, BusinessResult br)
        {
            const string EconomicValidationDeleteQueryFromFarm = @"
DELETE FROM PV.EconomicValidation 
WHERE 
    PV.EconomicValidation.DomainId = @DomainId
    AND PV.EconomicValidation.FarmId IN (SELECT Id FROM @Ids)
;";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(conn, br))
            using (DataAccessCommand cmdSql = session.CreateSqlCommand(EconomicValidationDeleteQueryFromFarm))
            {
                cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));
                cmdSql.ExecuteNonQuery();
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Same removal keyed on harvest years: every farm's rows for those years are deleted,
        /// whatever their kinds.
        /// </summary>
        public static void DeleteEconomicValidationFromHarvestYears(IEnumerable<Guid> harvestYearIds, ConnectBase conn, BusinessResult br)
        {
            const string EconomicValidationDeleteQueryFromHarvestYear = @"
DELETE FROM PV.EconomicValidation 
WHERE 
    PV.EconomicValidation.DomainId = @DomainId
    AND PV.EconomicValidation.HarvestYearId IN (SELECT Id FROM @Ids)
;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            using (DataAccessCommand cmdSql = session.CreateSqlCommand(EconomicValidationDeleteQueryFromHarvestYear))
            {
                cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", harvestYearIds));
                cmdSql.ExecuteNonQuery();
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Writes the economic item values of every support in values for the supply cost and
        /// harvest price kinds held by values. One record is built for each main item kind except
        /// None and for each support. Zero values are never kept: the MERGE deletes a matching row
        /// and skips the insert, so a zero placeholder clears any value left from an earlier save.
        /// Example: 4 main kinds besides None and 3 supports give 12 records.
        /// </summary>
        public static void Save(EconomicItemValues values, ConnectBase conn, BusinessResult br)
        {
            // The metadata gives the column layout the records must have for the
            // PV.EconomicItemValueTypeTable table type sent below.
            SqlMetaData[] metaData = EconomicItemValueDataRecord.CreateMetaData();
            List<SqlDataRecord> parameterRecords = EconomicItemValueDataRecord.CreateSqlDataRecord();

            foreach (MainEconomicItemKind mainItemKind in Enum.GetValues(typeof(MainEconomicItemKind)))
            {
                if (mainItemKind == MainEconomicItemKind.None)
                {
                    continue;
                }
                foreach (Support support in values.Supports.Content)
                {
                    // When GetEconomicItem returns null, a placeholder with Value 0 is used
                    // instead. It takes its item from the hierarchy for that main kind, so the
                    // MERGE deletes any stored value for that item and support.
                    EconomicItemValue valToStore = values.GetEconomicItem(mainItemKind, support, false)
                    ?? new EconomicItemValue()
                    {
                        EconomicItem = values.EconomicItemHierarchy.Get(mainItemKind),
                        Support = support,
                        Value = 0
                    };
                    parameterRecords.Add(EconomicItemValueDataRecord.CreateRecord(metaData, valToStore));
                }
            }
            // Returns without opening a session when no record was built, for example when values
            // holds no supports.
            if (parameterRecords.Count == 0)
            {
                return;
            }
            // NeedStore is 0 for a zero value: that row is deleted when it exists and is not
            // inserted when it does not. ROWLOCK asks SQL Server for row-level locks on the
            // target.
            const string EconomicItemValueMergeTableQuery = @"
MERGE INTO PV.EconomicItemValue WITH (ROWLOCK) Dst
USING (
    SELECT
        EIV.SupportId AS SupportId,
        EIV.EconomicItemId AS EconomicItemId,
        EIV.Value AS Value,
        CASE WHEN EIV.Value = 0 THEN 0 ELSE 1 END AS NeedStore
    FROM @EconomicItemValues EIV
    ) Src
ON Dst.DomainId = @DomainId AND Dst.SupportId = Src.SupportId AND Dst.EconomicItemId = Src.EconomicItemId AND Dst.SupplyCostKindId = @SupplyCostKindId AND Dst.HarvestPriceKindId = @HarvestPriceKindId
WHEN NOT MATCHED AND Src.NeedStore = 1 THEN INSERT (DomainId, SupportId, EconomicItemId, SupplyCostKindId, HarvestPriceKindId, Value) VALUES (@DomainId, Src.SupportId, Src.EconomicItemId, @SupplyCostKindId, @HarvestPriceKindId, Src.Value)
WHEN MATCHED AND Src.NeedStore = 1 THEN UPDATE SET Value=Src.Value
WHEN MATCHED AND Src.NeedStore = 0 THEN DELETE
;";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(conn, br))
            using (DataAccessCommand cmdSql = session.CreateSqlCommand(EconomicItemValueMergeTableQuery))
            {
                cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdSql.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCostKindId", (int)values.SupplyCostKind));
                cmdSql.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HarvestPriceKindId", (short)values.HarvestPriceKind));
                // The records travel as one table-valued parameter typed
                // PV.EconomicItemValueTypeTable, so their shape must match that type.
                cmdSql.Parameters.Add(SqlQueryService.CreateSqlDataRecordParameter("@EconomicItemValues", "PV.EconomicItemValueTypeTable", parameterRecords));
                cmdSql.ExecuteNonQuery();
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Reads the stored item values of the given supports for one supply cost and harvest price
        /// kind into a new EconomicItemValues built on a fresh EconomicItemHierarchy. It then
        /// consolidates them support by support. An item with no stored row is simply absent before
        /// consolidation, which matches Save deleting zero values.
        /// </summary>
        public static EconomicItemValues Load(Supports supports, SupplyCostKind supplyCostKind, HarvestPriceKind harvestPriceKind, ConnectBase conn, BusinessResult br)
        {
            const string EconomicItemValueSelectQuery = @"
SELECT 
    PV.EconomicItemValue.EconomicItemId, 
    PV.EconomicItemValue.SupportId, 
    PV.EconomicItemValue.Value
FROM PV.EconomicItemValue 
WHERE 
    PV.EconomicItemValue.DomainId = @DomainId
    AND PV.EconomicItemValue.SupplyCostKindId = @SupplyCostKindId
    AND PV.EconomicItemValue.HarvestPriceKindId = @HarvestPriceKindId
    AND PV.EconomicItemValue.SupportId IN (SELECT Id FROM @SupportIds)
;";
            EconomicItemHierarchy itemHierarchy = new();
            EconomicItemValues resultEconomicItemValues = new(itemHierarchy, supports, supplyCostKind, harvestPriceKind);

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(conn, br))
            using (DataAccessCommand cmdSql = session.CreateSqlCommand(EconomicItemValueSelectQuery))
            {
                cmdSql.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmdSql.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCostKindId", (int)supplyCostKind));
                cmdSql.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HarvestPriceKindId", (short)harvestPriceKind));
                cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supports.Content.Select(item => item.Id)));
                using (var dr = cmdSql.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        EconomicItemValue economicItemValue = new EconomicItemValue();
                        // Item and support are resolved by id through the new hierarchy and
                        // through the supports passed in. The @SupportIds filter limits rows to
                        // those supports.
                        economicItemValue.EconomicItem = itemHierarchy.Get(dr.GetGuidValue("EconomicItemId"));
                        economicItemValue.Support = supports.Get(dr.GetGuidValue("SupportId"));
                        economicItemValue.Value = dr.GetValue<decimal>("Value", 0);
                        resultEconomicItemValues.Add(economicItemValue);
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            // Consolidate the values
            // Merge all suppports values of each economic item
            foreach (Support support in supports.Content)
            {
                // Consolidation runs only after every row has been read and the session disposed,
                // once per support, so it sees all loaded values for that support.
                EconomicComputer.Consolidate(resultEconomicItemValues, support);
            }
            return resultEconomicItemValues;
        }
        /// <summary>
        /// Returns the ids of supports that carry a plot of one of the given farms in the given
        /// harvest year, leaving out plots of kind Trace. The join gives one row per matching plot,
        /// so a support with several such plots appears once for each. The session asks for
        /// TransactionScopeOption.RequiresNew instead of joining a transaction already open on the
        /// caller's side.
        /// </summary>
        public static List<Guid> GetSupportIds(List<Guid> farmIds, Guid harvestYearId,ConnectBase connect, BusinessResult businessResult)
        {
            List<Guid> result = new();
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                string query = @" SELECT S.Id 
                                            FROM PV.Support AS S
                                                INNER JOIN PV.Plot AS P ON (S.Id = P.SupportId AND S.DomainId = P.DomainId)
                                            WHERE P.HarvestYearId = @HarvestYearId
                                                AND P.FarmId IN (Select Id FROM @FarmIds)
                                                AND P.PVPlotKindId <> @Trace
                                                AND S.DomainId = @DomainId;";
                using (DataAccessCommand cmdSql = session.CreateSqlCommand(query))
                {
                    cmdSql.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmdSql.SetParam("@HarvestYearId", harvestYearId);
                    cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    // @Trace is compared with PVPlotKindId as the int value of PVPlotKind.Trace.
                    cmdSql.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", (int)PVPlotKind.Trace));
                    using (DataAccessReaderResult rd = cmdSql.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            result.Add(rd.GetGuidValue("Id"));
                        }
                    }
                }
                if (businessResult.IsSuccess) session.Complete();
            }

            return result;
        }

        /// <summary>
        /// Maps each farm to the supplies it used in a harvest year, from two sources. One is
        /// supplies attached to actions with ActionStatusId 1 on plots of that farm; the other is
        /// supplies listed on that farm's supply entries. UNION drops repeated (SupplyId, FarmId)
        /// pairs across both parts, so each list holds distinct supply ids, and farms with no
        /// supply are not keys. Example: supply S on an action for farm F and again on a supply
        /// entry of F gives F mapped to [S] once.
        /// </summary>
        public static Dictionary<Guid, List<Guid>> GetHarvestYearSupplyIdsUsed(Guid harvestYearId, IEnumerable<Guid> farmIds, ConnectBase connect, BusinessResult businessResult)
        {
            Dictionary<Guid, List<Guid>> result = []; 
            
            // In the action part, the harvest year comes from PV.Action while the farm comes from
            // the plot of the action's support.
            string query = @"
                                        SELECT PV.ActionSupport_Supply.SupplyId, PV.Plot.FarmId
                                        FROM PV.Action
                                        INNER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport_Supply.DomainId = PV.Action.DomainId)
                                        INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId  AND PV.Plot.DomainId = PV.Action.DomainId) 
                                        WHERE PV.Action.DomainId = @DomainId
                                        AND PV.Plot.FarmId IN (SELECT id FROM @FarmIds )
                                        AND PV.Action.HarvestYearId = @HarvestYearId
                                        AND PV.Action.ActionStatusId = @ActionStatus
                                        GROUP BY PV.ActionSupport_Supply.SupplyId , PV.Plot.FarmId

                                        UNION

                                        SELECT PV.ItemSupplyEntry.SupplyId , PV.SupplyEntry.FarmId
                                        FROM PV.SupplyEntry
                                        INNER JOIN PV.ItemSupplyEntry ON (PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.ItemSupplyEntry.DomainId = PV.SupplyEntry.DomainId)
                                        WHERE PV.SupplyEntry.DomainId = @DomainId
                                        AND PV.SupplyEntry.HarvestYearId = @HarvestYearId
                                        AND PV.SupplyEntry.FarmId IN (SELECT id FROM @FarmIds )
                                        GROUP BY PV.ItemSupplyEntry.SupplyId, PV.SupplyEntry.FarmId;";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                using (DataAccessCommand cmdSql = session.CreateSqlCommand(query))
                {
                    cmdSql.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId()); 
                    cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    cmdSql.SetParam("@HarvestYearId", harvestYearId);
                    // @ActionStatus is the literal 1, as in the other action queries of this
                    // class.
                    cmdSql.SetParam("@ActionStatus", 1); 
                    using (DataAccessReaderResult rd = cmdSql.ExecuteReader())
                    {
                        while (rd.Read()) 
                        {
                            Guid farmId = rd.GetGuidValue("FarmId");
                            // The first row for a farm creates its list, and later rows append to
                            // it.
                            if(result.ContainsKey(farmId))
                            {
                                result[farmId].Add(rd.GetGuidValue("SupplyId"));
                            }
                            else
                            {
                                result.Add(farmId, [rd.GetGuidValue("SupplyId")]);
                            }
                        }
                    }
                }   
                if (businessResult.IsSuccess) session.Complete();
            }
            return result; 
        }

        /// <summary>
        /// Collects the supplies attached to actions with ActionStatusId 1 on the given supports,
        /// grouped by farm and harvest year. When the plot's farm has a PurchaseFarmId, the supply
        /// is filed under that purchase farm instead of the farm itself. Example: farm F1 with
        /// purchase farm P and supply S on its support in year H gives S in the set for P/H. Each
        /// key's HashSet keeps a supply once even when it shows up on several supports.
        /// </summary>
        public static Dictionary<FarmHarvestYear, HashSet<Guid>> SuppliesOnSupport(IReadOnlyCollection<Guid> supportIds, ConnectBase connect, BusinessResult businessResult)
        {
            Dictionary<FarmHarvestYear, HashSet<Guid>> result = new();
            using(DataAccessSession<SqlDataExceptionHandler<Object>> session = new(connect, businessResult))
            {
                string query = @"SELECT	PV.Action.HarvestYearId,
		PV.Plot.FarmId,
		PV.ActionSupport_Supply.SupplyId,
        PV.Farm.PurchaseFarmId
FROM  PV.ActionSupport_Supply
INNER JOIN PV.Action ON (PV.ActionSupport_Supply.ActionId = PV.Action.Id
				    AND PV.Action.DomainId = PV.ActionSupport_Supply.DomainId)
INNER JOIN PV.Plot ON (PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId
                        AND PV.ActionSupport_Supply.DomainId = PV.Plot.DomainId )
INNER JOIN PV.Farm ON (PV.Plot.FarmId = PV.Farm.FarmId AND PV.Plot.DomainId = PV.Farm.DomainId)
WHERE   PV.ActionSupport_Supply.SupportId IN (SELECT Id FROM @SupportIds)
AND PV.ActionSupport_Supply.DomainId =  @DomainId
AND PV.Action.ActionStatusId = @ActionStatus;";
				using(DataAccessCommand cmdSql = session.CreateSqlCommand(query))
				{
                    cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                    cmdSql.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmdSql.SetParam("@ActionStatus", 1);
                    using(DataAccessReaderResult rd = cmdSql.ExecuteReader())
                    {
                        while(rd.Read())
                        {
                            // PurchaseFarmId may be null; only then is the plot's own FarmId used
                            // as the key farm.
                            Guid? purchaseFarmId = rd.GetNullableValue<Guid>("PurchaseFarmId");
                            Guid farmId = purchaseFarmId ?? rd.GetGuidValue("FarmId");
                            Guid harvestYearId = rd.GetGuidValue("HarvestYearId");
                            Guid supplyId = rd.GetGuidValue("SupplyId");
                            FarmHarvestYear key = new() { FarmId = farmId, HarvestYearId = harvestYearId };
                            // The set for a key is created the first time that key appears; rows
                            // with equal FarmHarvestYear keys then add to the same set.
                            if (!result.ContainsKey(key)) result[key] = new HashSet<Guid>();
                            result[key].Add(supplyId); 
                        }
                    }
				}
				if(businessResult.IsSuccess) session.Complete();
			}

			return result;
        }

		/// <summary>
		/// Same grouping as SuppliesOnSupport, but for one action: its supplies are keyed by the
		/// harvest year and by the farm of each support's plot, or that farm's purchase farm when
		/// one is set. If the action's status is not 1, the result is empty.
		/// </summary>
		public static Dictionary<FarmHarvestYear, HashSet<Guid>> SuppliesOnAction(Guid actionId, ConnectBase connect, BusinessResult businessResult)
		{
			Dictionary<FarmHarvestYear, HashSet<Guid>> result = new();
			using(DataAccessSession<SqlDataExceptionHandler<Object>> session = new(connect, businessResult))
			{
				string query = @"SELECT A.HarvestYearId
                                ,P.FarmId
                                ,ASS.SupplyId
                                ,F.PurchaseFarmId
                            FROM PV.ActionSupport_Supply ASS
                            INNER JOIN PV.Action A ON (ASS.ACtionId = A.Id AND ASS.DomainId = A.DomainId)
                            INNER JOIN PV.Plot P ON (ASS.SupportId = P.SupportId AND ASS.DomainId = P.DomainId)
                            INNER JOIN PV.Farm F ON (P.FarmId = F.FarmId AND P.DomainId = F.DomainId)
                            WHERE ASS.ActionId = @ActionId
                            AND ASS.DomainId = @DomainId
                            AND A.ActionStatusId = @ActionStatus;";
                using(DataAccessCommand cmdSql = session.CreateSqlCommand(query))
                {
                    cmdSql.SetParam("@ActionId", actionId);
                    cmdSql.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmdSql.SetParam("@ActionStatus", 1);
                    using(DataAccessReaderResult rd = cmdSql.ExecuteReader())
                    {
                        while(rd.Read())
                        {
                            // The purchase farm, when present, replaces the plot's farm in the
                            // key, exactly as in SuppliesOnSupport.
                            Guid? purchaseFarmId = rd.GetNullableValue<Guid>("PurchaseFarmId");
                            Guid farmId = purchaseFarmId ?? rd.GetGuidValue("FarmId");
                            Guid harvestYearId = rd.GetGuidValue("HarvestYearId");
                            Guid supplyId = rd.GetGuidValue("SupplyId");
                            FarmHarvestYear key = new() { FarmId = farmId, HarvestYearId = harvestYearId };
                            if (!result.ContainsKey(key)) result[key] = new HashSet<Guid>();
                            result[key].Add(supplyId);        
                        }
                    }
                }
                if(businessResult.IsSuccess) session.Complete();
			}
            return result; 
		}

        /// <summary>
        /// Deletes every stored economic item value of the given supports, for all supply cost and
        /// harvest price kinds, in a session opened with RequiresNew.
        /// </summary>
        public static void DeleteEconomicItemValueFromSupport(HashSet<Guid> supportIds, ConnectBase connect, BusinessResult businessResult)
        {

            string economicItemValueDeleteQuery = @"DELETE PV.EconomicItemValue 
FROM PV.EconomicItemValue 
WHERE PV.EconomicItemValue.SupportId IN (SELECT Id FROM @SupportIds)
AND PV.EconomicItemValue.DomainId = @DomainId;";

			// Returns without touching the database when an earlier step has already failed or
			// when there is nothing to delete.
			if (!businessResult.IsSuccess) return;
			if(supportIds.Count == 0) return; 
			using(DataAccessSession<SqlDataExceptionHandler<Object>> session = new(connect, TransactionScopeOption.RequiresNew,businessResult))
			{
				using(DataAccessCommand cmdSql = session.CreateSqlCommand(economicItemValueDeleteQuery))
				{
					cmdSql.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
					cmdSql.ExecuteNonQuery();
				}
				if(businessResult.IsSuccess) session.Complete();
			}
        }

		
		/// <summary>
		/// Sets IsUpdated=0 on the current domain's supply prices, narrowed by whichever filters
		/// are given: a null supplyIds covers every supply, and a null farmId covers every farm.
		/// When a farm is given, its purchase farm's prices are cleared too. Example: farmId F with
		/// purchase farm P and supplyIds {S} clears the price rows for (F, S) and (P, S) in every
		/// harvest year.
		/// </summary>
		public static void InvalidateSuppliesPrice(IEnumerable<Guid> supplyIds, Guid? farmId, ConnectBase connect, BusinessResult businessResult)
		{	
			string supplyPriceInvalidationQuery = @"
UPDATE PV.SupplyPrice
    SET IsUpdated = 0 
WHERE 
    PV.SupplyPrice.DomainId = @DomainId
";
            // Each filter is appended only when its value exists, and its table parameter is added
            // below under the same condition, so the query text and the parameters stay in step.
            if (farmId.HasValue) supplyPriceInvalidationQuery += " AND PV.SupplyPrice.FarmId IN (Select Id FROM @FarmIds) ";
            if (supplyIds != null) supplyPriceInvalidationQuery += " AND PV.SupplyPrice.SupplyId IN (Select Id FROM @SupplyIds) ";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                
                List<Guid> farms = new List<Guid>();
                if (farmId != null)
                {
                    // The purchase farm is read on the session's connection before the update
                    // runs. The farm itself is always in the list, and the purchase farm is added
                    // only when one exists.
                    Guid? purchaseFarmId = GetPurchaseFarmId((Guid)farmId, session.Connection, businessResult);
                    farms.Add((Guid)farmId);
                    if (purchaseFarmId != null) farms.Add((Guid)purchaseFarmId);
                }
                using (DataAccessCommand cmdSql = session.CreateSqlCommand(supplyPriceInvalidationQuery))
                {
                    cmdSql.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    if (farmId != null) cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farms));
                    if (supplyIds != null) cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    // The command timeout is set to 120 for this update.
                    cmdSql.TimeOut = 120;
                    cmdSql.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess) session.Complete();
            }
		}
		/// <summary>
		/// Clears supply price flags for the given supplies on one farm and on its purchase farm,
		/// if any. It is limited to the harvest years returned by NextHarvestYearIds of the given
		/// harvest year. Unlike the other overload, every filter is required here.
		/// </summary>
		public static void InvalidateSuppliesPrice(IEnumerable<Guid> supplyIds, Guid farmId, Guid harvestYearId, ConnectBase connect, BusinessResult businessResult)
		{	
			string supplyPriceInvalidationQuery = @"
UPDATE PV.SupplyPrice
    SET IsUpdated = 0 
WHERE PV.SupplyPrice.DomainId = @DomainId
AND PV.SupplyPrice.FarmId IN (Select Id FROM @FarmIds)
AND PV.SupplyPrice.SupplyId IN (Select Id FROM @SupplyIds)
AND PV.SupplyPrice.HarvestYearId IN (SELECT Id FROM @HarvestYearIds);";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new(connect, TransactionScopeOption.RequiresNew, businessResult))
            {
                List<Guid> farms = new() { farmId };
                Guid? purchaseFarmId = GetPurchaseFarmId(farmId, session.Connection, businessResult);
                if (purchaseFarmId != null) farms.Add((Guid)purchaseFarmId);
                // The harvest year is found through a HarvestYearLoader built on connect, not on
                // the session's connection, by loading the harvest years and picking
                // harvestYearId.
                HarvestYearLoader hyLoader = new HarvestYearLoader(businessResult, connect);
				HarvestYears hYears = hyLoader.GetHarvestYears();
				HarvestYear harvestYear = hYears.Get(harvestYearId);
			
                using (DataAccessCommand cmdSql = session.CreateSqlCommand(supplyPriceInvalidationQuery))
                {
                    cmdSql.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farms));
                    cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    cmdSql.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYear.NextHarvestYearIds()));
                    cmdSql.TimeOut = 120;
                    cmdSql.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess) session.Complete();
            }
		}	

		/// <summary>
		/// Reads a farm's id and name and, under a condition, its purchase farm. The purchase farm
		/// is filled when no minimal date is given, when no change date is recorded, or when the
		/// recorded change is on or before minimalPurchaseFarmIdLastChange, compared with
		/// DateComparisonType.Day. A non-null PurchaseFarmInfo is returned even when no farm row
		/// matches, with its fields left at their defaults.
		/// </summary>
		public static PurchaseFarmInfo? GetPurchaseFarmInfo(Guid farmId, ConnectBase connect, BusinessResult businessResult, DateTime? minimalPurchaseFarmIdLastChange = null)
		{
            PurchaseFarmInfo purchaseFarmInfo = new();
			using(DataAccessSession<SqlDataExceptionHandler<Object>> session = new(connect, businessResult))
			{
				string query = @"SELECT
                                    F.FarmId as FarmId,
                                    T.Name as FarmName,
                                    F.PurchaseFarmId as PurchaseFarmId,
                                    TP.Name as PurchaseFarmName,
                                    F.PurchaseFarmIdLastChange as PurchaseFarmIdLastChange      
                                FROM
                                    PV.Farm F
                                INNER JOIN PV.Third T ON (T.Id = F.FarmId AND T.DomainId = F.DomainId)
                                LEFT OUTER JOIN PV.Third TP ON (TP.Id = F.PurchaseFarmId AND TP.DomainId = F.DomainId)
                                WHERE
                                    F.FarmId = @FarmId
                                AND
                                    F.DomainId = @DomainId;";
                using(DataAccessCommand cmdSql = session.CreateSqlCommand(query))
                {
                    cmdSql.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmdSql.SetParam("@FarmId", farmId);
                    using(DataAccessReaderResult rd = cmdSql.ExecuteReader())
                    {
                        // Only the first row is read; the FarmId and DomainId filters select a
                        // single farm.
                        if(rd.Read())
                        {
                            purchaseFarmInfo.FarmId = rd.GetValue<Guid>("FarmId");
                            purchaseFarmInfo.FarmName = rd.GetStringValue("FarmName");
                            DateTime? lastChange = rd.GetNullableValue<DateTime>("PurchaseFarmIdLastChange");
                            // Example: with a minimal date on day D, a change recorded later on
                            // day D still passes, while a change on the next day leaves the
                            // purchase farm id and name unset.
                            if(minimalPurchaseFarmIdLastChange == null || lastChange == null || DateHelper.IsLessThanOrEqualTo(lastChange.Value, minimalPurchaseFarmIdLastChange, DateComparisonType.Day))
                            {
								purchaseFarmInfo.PurchaseFarmId = rd.GetNullableValue<Guid>("PurchaseFarmId");
								purchaseFarmInfo.PurchaseFarmName = rd.GetStringValue("PurchaseFarmName");
							}
                        }
                    }
                }
                if(businessResult.IsSuccess) session.Complete();
			}
            return purchaseFarmInfo;
		}

		/// <summary>
		/// Returns only the purchase farm id, passing no minimal date, so any recorded purchase
		/// farm is returned; the result is null when the farm has none.
		/// </summary>
		public static Guid? GetPurchaseFarmId(Guid farmId, ConnectBase connect, BusinessResult businessResult)
		{
			return GetPurchaseFarmInfo(farmId, connect, businessResult)?.PurchaseFarmId;
		}
	}
}

/*
 * Loads one page of supply ending-stock rows for mobile sync. Farms are first resolved from the
 * sync filter's farm groups, and purchase-linked farms are dropped. On the first page the
 * harvest-year stock of each of those farms is recalculated. A query built by StockQueryBuilder is
 * then patched into a keyset page over PV.StockSupply.Id, and the last id read is stored in the
 * shared SyncSqlQueryService state that decides where the next call resumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Economic.Supply.QueryBuilder;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// Stateless; all paging state lives in SyncSqlQueryService.CurrentLastEntityId, so calls for
    /// one sync must run in sequence.
    /// </summary>
    public static class SupplyStockDalService
    {
        #region Methods
        /// <summary>
        /// Load supply stock
        /// </summary>
        /// <param name="br"></param>
        /// <param name="filter"></param>
        public static List<SupplyStock> Load(BusinessResult br, FilterBase filter, ConnectBase connect)
        {
            List<Common.Economic.Supply.SupplyStock> entities = new List<Common.Economic.Supply.SupplyStock>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // Exits early with an empty list only when the filter carries neither farm groups
                // nor a last harvest year.
                if (!filter.SyncFilter.HaveFarmGroups && !filter.SyncFilter.HaveLastHarvestYearId)
                    return entities;

                // When thresholds are not respected this stays 0 and the query is built as a plain
                // SELECT without TOP.
                int thresholdSupplyEntryStock = 0;
                if (filter.RespectThreshold)
                {
                    thresholdSupplyEntryStock = ThresholdService.GetThresholdValue(ThresholdConcept.SupplyEntryStock, session.Connection, br);
                    if (br.HasViolations(BusinessViolationLevel.Error))
                    {
                        // A failed threshold read returns null rather than an empty list, so
                        // callers must handle both.
                        return null;
                    }
                }

                // Only farms whose PurchaseFarmId is null are kept; their ids feed both the stock
                // recalculation and the query filter.
                List<Guid> farmIds = LoadFarms(session.Connection, filter.SyncFilter.FarmGroupIds, br).Where(item => !item.Description.PurchaseFarmId.HasValue).Select(item => item.Id).ToList();

                StockQueryBuilder queryBuilder;
                // The empty Guid string marks the first page of a sync run, so the stock
                // recalculation runs once per run, before any page is read.
                if (SyncSqlQueryService.CurrentLastEntityId == Guid.Empty.ToString())
                {
                    foreach (Guid farmId in farmIds)
                    {
                        StockEngine.UpdateHarvestYearStock(session.Connection, filter.SyncFilter.LastHarvestYearId, farmId, br);
                    }
                }

                queryBuilder = new StockQueryBuilder();
                queryBuilder.FarmIds = farmIds;
                queryBuilder.HarvestYearIds = new List<Guid> { filter.SyncFilter.LastHarvestYearId };
                queryBuilder.SupplyIds = null;
                // The "@" prefix makes the builder emit @SELECT, @FROM and @WHERE placeholders,
                // which are swapped for real SQL keywords below.
                queryBuilder.KeywordsPrefix = "@";
                queryBuilder.Fields.Add("PV.StockSupply.HarvestYearId");
                queryBuilder.Fields.Add("PV.StockSupply.Id");
                queryBuilder.Fields.Add("PV.StockSupply.EndingStock");
                queryBuilder.Fields.Add("PV.StockSupply.SupplyId");
                queryBuilder.Fields.Add("PV.StockSupply.FarmId");
                queryBuilder.Build();

                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(queryBuilder.Query))
                {
                    queryBuilder.CopyParams(sqlCommand.Parameters);
                    sqlCommand.CommandText = sqlCommand.CommandText.Replace("@FROM", "FROM");
                    // With a threshold of 500 the SQL starts "SELECT TOP 500", so one call returns
                    // at most 500 rows.
                    sqlCommand.CommandText = sqlCommand.CommandText.Replace("@SELECT", filter.RespectThreshold ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "SELECT TOP {0}", thresholdSupplyEntryStock) : "SELECT");
                    // The placeholder becomes "WHERE PV.StockSupply.Id > @LastEntityId AND ", so
                    // the builder's own conditions follow the AND.
                    sqlCommand.CommandText = sqlCommand.CommandText.Replace("@WHERE", string.Format(System.Globalization.CultureInfo.InvariantCulture, "WHERE {0}.{1} > @LastEntityId AND ", "PV.StockSupply", "Id"));
                    // Ordering by Id ascending keeps the "Id > last id" condition consistent from
                    // one page to the next.
                    sqlCommand.CommandText += string.Format(System.Globalization.CultureInfo.InvariantCulture, " ORDER BY {0}.{1} ASC ", "PV.StockSupply", "Id");
                    sqlCommand.SetParam("@LastEntityId", SyncSqlQueryService.CurrentLastEntityId);

                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid id = reader.GetValue<Guid>("Id");
                            Guid supplyId = reader.GetValue<Guid>("SupplyId");
                            Guid farmId = reader.GetValue<Guid>("FarmId");
                            Guid harvestYearId = reader.GetValue<Guid>("HarvestYearId");
                            // A database null in EndingStock is read as zero.
                            decimal stock = reader.GetValue("EndingStock", decimal.Zero);

                            entities.Add(new Common.Economic.Supply.SupplyStock
                            {
                                Id = id,
                                HarvestYearId = harvestYearId,
                                SupplyId = supplyId,
                                FarmId = farmId,
                                Stock = stock
                            });
                        }
                    }

                    if (entities.Count > 0)
                    {
                        // The last id is recorded together with the threshold, which gives the
                        // starting point for the next page.
                        SyncSqlQueryService.SaveLastEntityId<Common.Economic.Supply.SupplyStock, System.Guid>(entities, item => item.Id, thresholdSupplyEntryStock);
                    }
                    else
                    {
                        // An empty page clears the marker. SyncSupplyStockService copies it into
                        // LastAddedEntityId, and a null there stops further loading.
                        SyncSqlQueryService.CurrentLastEntityId = null;
                    }
                    
                    // The session is completed only if no error was recorded during the load.
                    if (br.IsSuccess)
                        session.Complete();
                }
            }

            return entities;
        }

        /// <summary>
        /// Load farms
        /// </summary>
        /// <param name="connection">data connection</param>
        /// <param name="farmGroupIds">farm group ids of farms to load</param>
        /// <returns>farm collection</returns>
        private static FarmCollection LoadFarms(ConnectBase connection, List<Guid> farmGroupIds, BusinessResult br)
        {
            // Returns an empty collection when no farm in the current domain belongs to the given
            // groups.
            FarmCollection entities = new FarmCollection();
            string sql = " SELECT PV.Farm.FarmId,\r\n" +
                "    PV.Farm.PurchaseFarmId,\r\n" +
                "    PV.Farm.FarmGroupId\r\n" +
                " FROM PV.Farm \r\n" +
                " INNER JOIN PV.FarmGroup ON (PV.Farm.FarmGroupId = PV.FarmGroup.Id AND PV.FarmGroup.DomainId = PV.Farm.DomainId)\r\n" +
                " WHERE  PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)\r\n" +
                " AND PV.Farm.DomainId = @DomainId;";


            // Opens its own session on the caller's connection and commits it only on success.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, br))
            {
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(sql))
                {
                    // The group ids are sent as a table-valued parameter, which the SQL reads
                    // through "SELECT Id FROM @FarmGroupIds".
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    // Both the farm and, through the join, its group are restricted to the current
                    // domain.
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entities.Add(new Farm
                            {
                                Id = reader.GetGuidValue("FarmId"),
                                Description = new FarmDescription
                                {
                                    PurchaseFarmId = reader.GetNullableValue<Guid>("PurchaseFarmId"),
                                    FarmGroupId = reader.GetGuidValue("FarmGroupId")
                                }
                            });

                        }
                    }
                }
                if (br.IsSuccess)
                    session.Complete();
            }
            // Each Farm carries only its id, group id and nullable PurchaseFarmId.
            return entities;
        }
        #endregion Methods
    }
}

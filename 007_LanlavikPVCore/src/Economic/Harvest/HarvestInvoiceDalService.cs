/*
 * Persists harvest invoices and keeps the economic, stock and price data that depend on them up to
 * date. Add inserts each invoice header, then its lines, then fills in missing harvest prices from
 * line prices, all inside one data-access session that is completed only if the shared
 * BusinessResult is still successful. After the loop it invalidates economic results per harvest
 * year and farm, and stock and supply prices per destination. Delete runs the reverse path: it
 * loads the invoices first, invalidates while the rows still exist, and removes the lines before
 * the headers. Add and Update renumber line Order before writing, while loading goes to
 * HarvestInvoiceDalLoader and updating to HarvestInvoiceDalUpdater.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public static class HarvestInvoiceDalService
    {
        public static void Add(HarvestInvoiceCollection invoices, ConnectBase connect, BusinessResult businessResult)
        {
            // Filling purposes, the new records are sent in a specific order: Order order of HarvestInvoiceLine are automatically generated in order to match
            // > This leads to unique key collision when trying to add the lines in another order (order By item.Order for instance)
            ResetLinesOrder(invoices);

            const string columnsSql = @"
INSERT INTO PV.HarvestInvoice (Id, ThirdId, HarvestYearId, HarvestInvoiceKindId, DomainId, FarmId, Date, Code, Note)
VALUES (@Id, @ThirdId, @HarvestYearId, @HarvestInvoiceKindId, @DomainId, @FarmId, @Date, @Code, @Note);";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoice>(connect, businessResult))
            {
                foreach (HarvestInvoice invoice in invoices)
                {
                    using (var command = session.CreateSqlCommand(columnsSql))
                    {
                        command.SetParam("@Id", invoice.Id);
                        command.SetParam("@ThirdId", invoice.Description.ThirdId);
                        command.SetParam("@HarvestYearId", invoice.Description.HarvestYearId);
                        command.SetParam("@HarvestInvoiceKindId", (int)invoice.Description.HarvestInvoiceKindId);

                        // The domain comes from the current query context, not from the invoice,
                        // so every insert lands in the caller's current domain.
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        command.SetParam("@FarmId", invoice.Description.FarmId);
                        command.SetParam("@Date", invoice.Description.Date);
                        command.SetParam("@Code", invoice.Description.Code);
                        command.SetParam("@Note", invoice.Description.Note);

                        SyncSqlQueryService.UseContextInQuery(SyncConcept.HarvestInvoice, command);

                        // The exception handler is given a one-item list holding only the invoice
                        // about to be inserted, replacing the previous invoice's list, before the
                        // command executes.
                        session.ExceptionHandler.Items = new List<HarvestInvoice> { invoice };
                        command.ExecuteNonQuery();

                        // Each step checks the shared result and returns at the first failure,
                        // which skips session.Complete and the invalidations after the loop.
                        if (!businessResult.IsSuccess)
                            return;

                        // Lines are written after their header, on the same session connection,
                        // with the invoice id and harvest year passed explicitly.
                        HarvestInvoiceLineDalService.Add(invoice.Lines, invoice.Id, invoice.Description.HarvestYearId, session.Connection, businessResult);

                        if (!businessResult.IsSuccess)
                            return;

                        InitializeHarvestPrices(invoice, session.Connection, businessResult);
                    }
                }

                // This runs after every header has been inserted because InvalidateEconomic finds
                // the harvest year and farm pairs by reading the PV.HarvestInvoice rows for these
                // ids.
                InvalidateEconomic(invoices.Select(item => item.Id), session.Connection, businessResult);
                InvalidateSupplyStockAndPrice(invoices, session.Connection, businessResult);

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// For each line with a harvest movement and a price, resolves the movement's harvest and
        /// reads the stored price for that farm, harvest year and harvest. It writes the line's
        /// price only when no price is stored yet, so an existing price is never overwritten. Lines
        /// are visited by ascending Order, so when several lines share a harvest the lower Order is
        /// handled first. A failure reported in the result stops the loop.
        /// </summary>
        internal static void InitializeHarvestPrices(HarvestInvoice invoice, ConnectBase connect, BusinessResult businessResult)
        {
            foreach (HarvestInvoiceLine invoiceLine in invoice.Lines.OrderBy(item => item.Order))
            {
                if (!Lanlavik.GuidHelper.IsNullOrEmpty(invoiceLine.HarvestMovementId) && invoiceLine.Price != null)
                {
                    Guid harvestId = GetHarvestId(invoiceLine.HarvestMovementId, connect, businessResult);

                    if (!businessResult.IsSuccess)
                        return;


                    decimal? priceHarvest = StockPriceHarvestDalService.GetPrice(new StockPriceHarvestFilter()
                    {
                        DefaultFilterSettings = new DefaultFilterSettings
                        {
                            FarmIds = new List<Guid> { invoice.Description.FarmId },
                            HarvestYearId = invoice.Description.HarvestYearId
                        },
                        HarvestIds = new List<Guid> { harvestId }

                    }, connect, businessResult);

                    if (!businessResult.IsSuccess)
                        return;


                    if (priceHarvest == null)
                    {
                        StockPriceHarvestCollection stockPricesHarvestCollection = new StockPriceHarvestCollection
                        {
                            new StockPriceHarvest
                            {
                                FarmId = invoice.Description.FarmId,
                                HarvestId = harvestId,
                                HarvestYearId = invoice.Description.HarvestYearId,
                                Price = invoiceLine.Price.Value,
                            }
                        };

                        StockPriceHarvestDalService.UpdatePriceHarvests(stockPricesHarvestCollection, (Lanlavik.Progiciel.Data.Connect)connect, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a harvest movement id to its harvest id with a one-column query from
        /// HarvestMovementQueryBuilder, filtered on that single id and read back as a scalar.
        /// </summary>
        private static Guid GetHarvestId(Guid movementId, ConnectBase connect, BusinessResult businessResult)
        {
            var builder = new HarvestMovementQueryBuilder();
            builder.Fields.Add("PV.ActionSupport_HarvestMovement.HarvestId");
            builder.Ids = new List<Guid> { movementId };
            builder.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestMovement>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(builder.Query))
                {
                    try
                    {
                        builder.CopyParams(command.Parameters);

                        return command.ExecuteScalar().CommandResultAsGuid.Value;
                    }
                    finally
                    {
                        // Being in finally, this completes the session after the value has been
                        // read, provided the result is still successful.
                        if (businessResult.IsSuccess)
                            session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers each invoice's lines by their position in the list and discards incoming Order
        /// values: lines holding Order 5, 2 and 9, in that list order, become 0, 1 and 2.
        /// </summary>
        private static void ResetLinesOrder(IEnumerable<HarvestInvoice> invoices)
        {
            foreach (HarvestInvoice invoice in invoices)
            {
                for (int i = 0; i < invoice.Lines.Count; i++)
                {
                    invoice.Lines[i].Order = i;
                }
            }
        }

        public static void Load(HarvestInvoiceFilter filter, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            HarvestInvoiceDalLoader.Load(filter, businessResult);
        }

        public static void Load(IList<Guid> invoiceIds, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            HarvestInvoiceDalLoader.Load(invoiceIds, businessResult);
        }

        /// <summary>
        /// Picks the loader from the current sync context: Added and Updated share one loader,
        /// Deleted uses another, and any other action, including NoSync, throws
        /// NotSupportedException.
        /// </summary>
        public static void LoadSync(FilterBase filter, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            switch (SyncSqlQueryService.CurrentSyncContext.SyncAction)
            {
                case SyncAction.Added:
                case SyncAction.Updated:
                    HarvestInvoiceDalLoader.LoadSyncAddedOrUpdated(filter.SyncFilter, businessResult);
                    break;
                case SyncAction.Deleted:
                    HarvestInvoiceDalLoader.LoadSyncDeleted(filter.SyncFilter, businessResult);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Renumbers lines the same way Add does before handing the collection to the updater.
        /// </summary>
        public static void Update(HarvestInvoiceCollection invoices, BusinessResult businessResult)
        {
            ResetLinesOrder(invoices);

            HarvestInvoiceDalUpdater.Update(invoices, businessResult);
        }

        public static void Delete(List<Guid> invoiceIds, ConnectBase connect, BusinessResult businessResult)
        {
            // A null or empty id list returns without opening a session or touching the database.
            if (invoiceIds.IsNullOrEmpty())
                return;

            const string deleteSql = @"
DELETE FROM PV.HarvestInvoice
WHERE
    PV.HarvestInvoice.Id IN (SELECT Id FROM @HarvestInvoiceIds)
    AND PV.HarvestInvoice.DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoice>(connect, businessResult))
            {
                var invoices = new BusinessResult<HarvestInvoiceCollection>();

                // In sync mode the invoices are loaded with LoadingMode.FullMetadata and the
                // previous mode is restored right afterwards; without sync they load in the
                // current mode.
                if (SyncSqlQueryService.GetSyncAction() != SyncAction.NoSync)
                {
                    LoadingMode oldLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.FullMetadata;
                    Load(invoiceIds, invoices);
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = oldLoadingMode;
                }
                else
                {
                    Load(invoiceIds, invoices);
                }

                businessResult.Merge(invoices);

                // Invalidation runs before the delete because InvalidateEconomic reads the invoice
                // rows to find their harvest years and farms, and InvalidateSupplyStockAndPrice
                // needs the loaded lines' destinations.
                InvalidateEconomic(invoiceIds, session.Connection, businessResult);
                InvalidateSupplyStockAndPrice(invoices.Value, session.Connection, businessResult);

                // Lines are removed before their headers, and a failure here returns before the
                // header delete.
                HarvestInvoiceLineDalService.DeleteFromHarvestInvoice(invoiceIds, session.Connection, businessResult);
                if (!businessResult.IsSuccess)
                    return;

                using (var command = session.CreateSqlCommand(deleteSql))
                {
                    // The ids travel as a table-valued parameter, and the domain condition limits
                    // the delete to the current domain.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestInvoiceIds", invoiceIds));

                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.HarvestInvoice, command);
                    command.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Returns the distinct harvest ids reached through the invoices' lines and their harvest
        /// movements. The HashSet drops repeats, so two lines whose movements point to the same
        /// harvest yield one id. For null or empty input the result comes back with Value unset,
        /// and Value is assigned only when the query succeeded.
        /// </summary>
        public static BusinessResult<List<Guid>> GetHarvestIds(List<Guid> invoiceIds, ConnectBase connect)
        {
            var businessResult = new BusinessResult<List<Guid>>();

            if (invoiceIds.IsNullOrEmpty())
                return businessResult;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoice>(connect, businessResult))
            {
                const string selectSql = @"SELECT ASHM.HarvestId
                            FROM PV.HarvestInvoiceLine HIL
                            INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON HIL.DomainId = ASHM.DomainId AND HIL.HarvestMovementId = ASHM.Id
                            WHERE HIL.DomainId = @DomainId AND HIL.HarvestInvoiceId IN (SELECT Id From @HarvestInvoiceIds);";

                HashSet<Guid> harvestIds = new HashSet<Guid>();

                using (var command = session.CreateSqlCommand(selectSql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestInvoiceIds", invoiceIds));

                    using (var data = command.ExecuteReader())
                    {
                        while (data.Read())
                        {
                            harvestIds.Add(data.GetGuidValue("HarvestId"));
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    businessResult.Value = harvestIds.ToList();
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Hands EconomicDalService a query that yields each distinct harvest year and farm pair
        /// among the given invoice ids in the current domain, with the ids bound as a table-valued
        /// parameter. The invoice rows must still exist when this runs.
        /// </summary>
        public static void InvalidateEconomic(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            const string query =
@"
SELECT DISTINCT PV.HarvestInvoice.HarvestYearId, PV.HarvestInvoice.FarmId
FROM PV.HarvestInvoice
WHERE PV.HarvestInvoice.DomainId = @DomainId AND PV.HarvestInvoice.Id IN (SELECT Id FROM @Ids)
";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));

            EconomicDalService.InvalidateEconomicFarms(query, true, parameters, conn, br);
        }

        /// <summary>
        /// Collects one entry per line whose destination names a supply, keyed by the invoice's
        /// harvest year and the destination's farm, then invalidates stock and supply prices once
        /// per key. Example: an invoice for year Y with lines to farm A for supplies S1 and S2 and
        /// to farm B for S3 gives two groups, (Y, A) with S1 and S2 and (Y, B) with S3.
        /// </summary>
        public static void InvalidateSupplyStockAndPrice(IEnumerable<HarvestInvoice> invoices, ConnectBase conn, BusinessResult br)
        {
            var suppliesHarvestYearId = new List<Tuple<HarvestYearIdFarmId, Guid>>();
            foreach (HarvestInvoice invoice in invoices)
            {
                suppliesHarvestYearId.AddRange(invoice.Lines.Where(item => item.Destination != null && item.Destination.SupplyId != Guid.Empty)
                                                  .Select(line => Tuple.Create(new HarvestYearIdFarmId(invoice.Description.HarvestYearId, line.Destination.FarmId), line.Destination.SupplyId)));
            }
            // Nothing is invalidated when no line has a supply destination.
            if (suppliesHarvestYearId.Count == 0)
            {
                return;
            }

            foreach (var group in suppliesHarvestYearId.GroupBy(item => item.Item1, new HarvestYearIdFarmIdComparer()))
            {
                var suppliesIds = group.Select(item => item.Item2).ToList();
                StockEngine.InvalidateStock(group.Key.HarvestYearId, new[] {group.Key.FarmId}, suppliesIds, null, conn, br);
                
                EconomicDalService.InvalidateSuppliesPrice(suppliesIds, group.Key.FarmId, group.Key.HarvestYearId, conn, br);
            }
        }
    }
}

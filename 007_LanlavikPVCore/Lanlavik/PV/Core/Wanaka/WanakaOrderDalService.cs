/*
 * Reads and writes orders and their plot links with hand-built T-SQL, scoped to the current domain
 * through a @DomainId parameter. Each public method opens a DataAccessSession on the caller's
 * optional ConnectBase and threads one BusinessResult through its steps. It completes the session
 * only if that result is still a success. Private helpers receive con.Connection of the session
 * they are called from, so an order and its plot rows go through the same connection and the same
 * result. Changes driven by plots (cut, merge, deletion, crop change) move or drop rows of
 * PV.WanakaOrder_Plot without touching the order rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Wanaka;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Data access of the Wanaka orders (PV.WanakaOrder) and their plots (PV.WanakaOrder_Plot), which the order input and
    /// sync services call; written from those callers and from WanakaOfferDalService beside it (orders name their offer by
    /// WanakaOfferId). Every write is recorded under the WanakaOrder sync concept; an order's plots are rewritten with it.
    /// </summary>
    public static class WanakaOrderDalService
    {
        /// <summary>
        /// Passed to every SyncSqlQueryService.UseContextInQuery call below, including the commands
        /// that touch only PV.WanakaOrder_Plot. Plot-link writes are therefore tagged with the
        /// order concept as well.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.WanakaOrder;

        /// <summary>
        /// The column list of the load query. LoadWanakaOrders reads these columns back by their
        /// bare names (Id, WanakaOfferId and so on), so a column added here is loaded only once the
        /// reader maps it, and renaming one breaks the matching reader call. DomainId is filtered
        /// on but never selected.
        /// </summary>
        private const string OrderColumns = @"PV.WanakaOrder.Id,
                                        PV.WanakaOrder.WanakaOfferId,
                                        PV.WanakaOrder.FarmId,
                                        PV.WanakaOrder.HarvestYearId,
                                        PV.WanakaOrder.UsingDevice,
                                        PV.WanakaOrder.DeviceBrandId,
                                        PV.WanakaOrder.DeviceId,
                                        PV.WanakaOrder.FormatFileId,
                                        PV.WanakaOrder.WanakaStageGrowthId,
                                        PV.WanakaOrder.RiskOfLodging,
                                        PV.WanakaOrder.FirstDeliveryDate,
                                        PV.WanakaOrder.SecondDeliveryDate,
                                        PV.WanakaOrder.ThirdDeliveryDate,
                                        PV.WanakaOrder.FourthDeliveryDate";

        /// <summary>
        /// The orders of the filter's farms and harvest year (its default filter settings), restricted to the filter's ids,
        /// offers and plots when it gives some, each with its plots.
        /// </summary>
        public static BusinessResult<List<WanakaOrder>> LoadWanakaOrders(WanakaOrderFilter filter, ConnectBase connect = null)
        {
            // Value starts as an empty list, so a filter that matches no order returns success
            // with an empty list rather than null.
            var br = new BusinessResult<List<WanakaOrder>> { Value = new List<WanakaOrder>() };
            var parameters = new List<SqlParameter>();
            // The query text and its parameters are built by the same call, so each clause
            // appended to the text has its parameter in this list.
            string query = BuildLoadQuery(filter, parameters);

            // The session is handed br, and the steps below read br.IsSuccess to decide whether to
            // load the plots and whether to complete.
            using (var con = new DataAccessSession<SqlDataExceptionHandlerOrder>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    // The list always holds at least @DomainId, which BuildLoadQuery adds before
                    // anything else.
                    cmd.Parameters.AddRange(parameters.ToArray());
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Flags are stored as small integers. UsingDevice is true only for 1,
                            // so 0 or 2 both read as false. RiskOfLodging keeps null as null,
                            // reads 1 as true and reads any other value as false. OrderPlots
                            // starts empty so LoadOrderPlots can add to it, and an order without
                            // plot rows keeps the empty list.
                            br.Value.Add(new WanakaOrder
                            {
                                Id = reader.GetGuidValue("Id"),
                                OfferId = reader.GetGuidValue("WanakaOfferId"),
                                FarmId = reader.GetGuidValue("FarmId"),
                                HarvestYearId = reader.GetGuidValue("HarvestYearId"),
                                UsingDevice = reader.GetValue<short>("UsingDevice") == 1,
                                DeviceBrandId = reader.GetNullableValue<int>("DeviceBrandId"),
                                DeviceId = reader.GetNullableValue<int>("DeviceId"),
                                FormatFileId = reader.GetNullableValue<int>("FormatFileId"),
                                WanakaStageGrowthId = reader.GetNullableValue<int>("WanakaStageGrowthId"),
                                RiskOfLodging = reader.GetNullableValue<short>("RiskOfLodging") is short risk ? risk == 1 : null,
                                FirstDeliveryDate = reader.GetNullableValue<DateTime>("FirstDeliveryDate"),
                                SecondDeliveryDate = reader.GetNullableValue<DateTime>("SecondDeliveryDate"),
                                ThirdDeliveryDate = reader.GetNullableValue<DateTime>("ThirdDeliveryDate"),
                                FourthDeliveryDate = reader.GetNullableValue<DateTime>("FourthDeliveryDate"),
                                OrderPlots = new List<WanakaOrderPlot>()
                            });
                        }
                    }
                }

                // The plots are read in one extra query, and only when some order was read and
                // nothing has failed. With no orders the plot query is skipped. It runs on
                // con.Connection, the connection of this session.
                if (br.IsSuccess && br.Value.Count > 0)
                {
                    LoadOrderPlots(br.Value, con.Connection, br);
                }

                // Completed only when both the orders and their plots loaded with no failure
                // recorded in br.
                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>The T-SQL that loads the orders of a filter; its parameters are added to <paramref name="parameters"/>.</summary>
        public static string BuildLoadQuery(WanakaOrderFilter filter, List<SqlParameter> parameters)
        {
            // Every load is limited to the current domain. Each criterion below only appends an
            // AND clause, so criteria narrow the result and never widen it.
            string query = "SELECT " + OrderColumns + @"
                                FROM PV.WanakaOrder
                                WHERE PV.WanakaOrder.DomainId = @DomainId";
            // The domain parameter is added first and unconditionally, so the list is never empty,
            // even for a null filter.
            parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // A null filter returns every order of the current domain.
            if (filter == null)
            {
                return query;
            }

            if (filter.DefaultFilterSettings != null)
            {
                // A null or empty id collection means no restriction, not no match. For example,
                // with FarmIds empty and HarvestYearId equal to Guid.Empty, both the farm clause
                // and the year clause are left out.
                if (filter.DefaultFilterSettings.FarmIds != null && filter.DefaultFilterSettings.FarmIds.Count > 0)
                {
                    // The ids travel as a table-valued parameter read through its Id column, so
                    // the number of ids never changes the query text.
                    query += " AND PV.WanakaOrder.FarmId IN (SELECT Id FROM @FarmIds)";
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.DefaultFilterSettings.FarmIds));
                }
                // Guid.Empty stands for no harvest year and adds no clause.
                if (filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                {
                    query += " AND PV.WanakaOrder.HarvestYearId = @HarvestYearId";
                    parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId));
                }
            }
            // Ids, OfferIds and PlotIds follow the same rule as FarmIds: only a non-empty
            // collection adds a clause.
            if (filter.Ids != null && filter.Ids.Count > 0)
            {
                query += " AND PV.WanakaOrder.Id IN (SELECT Id FROM @Ids)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.Ids));
            }
            if (filter.OfferIds != null && filter.OfferIds.Count > 0)
            {
                query += " AND PV.WanakaOrder.WanakaOfferId IN (SELECT Id FROM @OfferIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@OfferIds", filter.OfferIds));
            }
            if (filter.PlotIds != null && filter.PlotIds.Count > 0)
            {
                // EXISTS rather than a join keeps one row per order even when several of its plots
                // are in @PlotIds. It also requires the plot row to share the order's DomainId.
                query += @" AND EXISTS (SELECT 1 FROM PV.WanakaOrder_Plot
                                              WHERE PV.WanakaOrder_Plot.WanakaOrderId = PV.WanakaOrder.Id
                                                AND PV.WanakaOrder_Plot.DomainId = PV.WanakaOrder.DomainId
                                                AND PV.WanakaOrder_Plot.PlotId IN (SELECT Id FROM @PlotIds))";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));
            }
            // Example: a filter with FarmIds {F}, HarvestYearId Y and OfferIds {O} returns the
            // domain clause plus three AND clauses. The parameters list then holds @DomainId,
            // @FarmIds, @HarvestYearId and @OfferIds, in that order.
            return query;
        }

        /// <summary>
        /// Fills OrderPlots of the given orders in place, with one query for all of them. Every
        /// order needs a non-null OrderPlots list, as LoadWanakaOrders sets it.
        /// </summary>
        private static void LoadOrderPlots(List<WanakaOrder> orders, ConnectBase connect, BusinessResult br)
        {
            // Grouping before ToDictionary keeps a repeated order id from throwing. Only the first
            // order with that id receives plots, and a later duplicate keeps its empty list. The
            // keys also serve as the distinct ids sent in @OrderIds.
            Dictionary<Guid, WanakaOrder> ordersById = orders.GroupBy(order => order.Id).ToDictionary(group => group.Key, group => group.First());
            const string query = @"SELECT PV.WanakaOrder_Plot.WanakaOrderId, PV.WanakaOrder_Plot.PlotId
                                     FROM PV.WanakaOrder_Plot
                                    WHERE PV.WanakaOrder_Plot.DomainId = @DomainId
                                      AND PV.WanakaOrder_Plot.WanakaOrderId IN (SELECT Id FROM @OrderIds)";
            // Opened on the connect passed by LoadWanakaOrders, which is that session's own
            // connection, with a plot-specific exception handler. It completes on its own only if
            // br is still a success.
            using (var con = new DataAccessSession<SqlDataExceptionHandlerWanakaOrderPlot>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OrderIds", ordersById.Keys));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row whose order id is not among the loaded orders is skipped
                            // rather than added.
                            if (ordersById.TryGetValue(reader.GetGuidValue("WanakaOrderId"), out WanakaOrder order))
                            {
                                // Only PlotId is filled; the other members of WanakaOrderPlot keep
                                // their defaults.
                                order.OrderPlots.Add(new WanakaOrderPlot { PlotId = reader.GetGuidValue("PlotId") });
                            }
                        }
                    }
                }
                if (br.IsSuccess)
                    con.Complete();
            }
        }

        /// <summary>Adds an order and its plots in the current domain; a null order writes nothing.</summary>
        public static BusinessResult AddOrder(WanakaOrder order, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            if (order == null)
            {
                return br;
            }

            // The insert, its sync context and the plot rows all go through this one session and
            // the same br.
            using (var con = new DataAccessSession<SqlDataExceptionHandlerOrder>(connect, br))
            {
                // DomainId is not taken from the order. SetCmdParameters sets @DomainId to the
                // current domain, so an order is always inserted into the caller's domain.
                const string query = @"INSERT INTO PV.WanakaOrder
                                (Id, DomainId, WanakaOfferId, FarmId, HarvestYearId, UsingDevice, DeviceBrandId, DeviceId, FormatFileId,
                                 WanakaStageGrowthId, RiskOfLodging, FirstDeliveryDate, SecondDeliveryDate, ThirdDeliveryDate, FourthDeliveryDate)
                                VALUES (@Id, @DomainId, @WanakaOfferId, @FarmId, @HarvestYearId, @UsingDevice, @DeviceBrandId, @DeviceId, @FormatFileId,
                                 @WanakaStageGrowthId, @RiskOfLodging, @FirstDeliveryDate, @SecondDeliveryDate, @ThirdDeliveryDate, @FourthDeliveryDate);";
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    // Shared with UpdateOrder, so both writes convert the flags and the nullable
                    // columns the same way. The INSERT uses every parameter it sets.
                    SetCmdParameters(order, cmd);
                    // Applied after the parameters and before execution, so this insert is
                    // recorded under the order concept.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }

                // The plots come after the order row so that their WanakaOrderId names an inserted
                // order. SaveOrderPlots returns at once if br already failed, so a failed insert
                // adds no plot rows.
                SaveOrderPlots(order, con.Connection, br);

                // Completed only if both the order and its plot rows were written without a
                // failure.
                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>Updates an order of the current domain and rewrites its plots.</summary>
        public static BusinessResult UpdateOrder(WanakaOrder order, ConnectBase connect = null)
        {
            // A null order writes nothing and returns success, as in AddOrder.
            var br = new BusinessResult();
            if (order == null)
            {
                return br;
            }

            using (var con = new DataAccessSession<SqlDataExceptionHandlerOrder>(connect, br))
            {
                // Rows are matched on both domain and id, so an order id belonging to another
                // domain is left unchanged. DomainId and Id are absent from the SET list and never
                // change.
                const string query = @"UPDATE PV.WanakaOrder
                                SET WanakaOfferId = @WanakaOfferId,
                                    FarmId = @FarmId,
                                    HarvestYearId = @HarvestYearId,
                                    UsingDevice = @UsingDevice,
                                    DeviceBrandId = @DeviceBrandId,
                                    DeviceId = @DeviceId,
                                    FormatFileId = @FormatFileId,
                                    WanakaStageGrowthId = @WanakaStageGrowthId,
                                    RiskOfLodging = @RiskOfLodging,
                                    FirstDeliveryDate = @FirstDeliveryDate,
                                    SecondDeliveryDate = @SecondDeliveryDate,
                                    ThirdDeliveryDate = @ThirdDeliveryDate,
                                    FourthDeliveryDate = @FourthDeliveryDate
                                WHERE PV.WanakaOrder.DomainId = @DomainId
                                  AND PV.WanakaOrder.Id = @Id;";
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    SetCmdParameters(order, cmd);
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }

                // The plots are replaced wholesale, not compared. For example, with stored plots
                // {P1, P2} and an order carrying {P2, P3}, both stored rows are deleted and then
                // P2 and P3 are inserted. An order whose OrderPlots is null or empty ends with no
                // plot rows, since SaveOrderPlots then inserts nothing.
                DeleteOrderPlots(new[] { order.Id }, con.Connection, br);
                SaveOrderPlots(order, con.Connection, br);

                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>Deletes orders of the current domain, their plots first.</summary>
        public static BusinessResult DeleteOrders(List<Guid> orderIds, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            // A null or empty list returns success without opening a session.
            if (orderIds == null || orderIds.Count == 0)
            {
                return br;
            }

            using (var con = new DataAccessSession<SqlDataExceptionHandlerOrder>(connect, br))
            {
                // The plot rows are removed before the orders, in the same session, so no row of
                // PV.WanakaOrder_Plot is left naming a deleted order.
                DeleteOrderPlots(orderIds, con.Connection, br);

                const string query = @"DELETE FROM PV.WanakaOrder
                                WHERE PV.WanakaOrder.Id IN (SELECT Id FROM @Ids)
                                  AND PV.WanakaOrder.DomainId = @DomainId;";
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Duplicates are removed here and in DeleteOrderPlots, so {A, A, B} deletes A
                    // and B once each. Ids from another domain match nothing.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", orderIds.Distinct()));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>Deletes the orders of the given farms (a farm deletion), their plots first.</summary>
        public static BusinessResult DeleteOrdersFromFarmIds(List<Guid> farmIds, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            // A null or empty farm list returns success without running any query.
            if (farmIds == null || farmIds.Count == 0)
            {
                return br;
            }

            var orderIds = new List<Guid>();
            // The orders are first found by farm and then deleted through DeleteOrders, so their
            // plot rows go exactly as in a direct deletion.
            const string query = @"SELECT PV.WanakaOrder.Id
                                     FROM PV.WanakaOrder
                                    WHERE PV.WanakaOrder.FarmId IN (SELECT Id FROM @FarmIds)
                                      AND PV.WanakaOrder.DomainId = @DomainId;";
            using (var con = new DataAccessSession<SqlDataExceptionHandlerOrder>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds.Distinct()));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            orderIds.Add(reader.GetGuidValue("Id"));
                        }
                    }
                }
                // DeleteOrders runs only if reading the ids succeeded, and con.Connection keeps it
                // on this session's connection. When no order was found, it returns at once on the
                // empty list.
                if (br.IsSuccess)
                {
                    // DeleteOrders returns its own BusinessResult. Merging it into br is what lets
                    // a failed deletion stop the Complete below.
                    br.Merge(DeleteOrders(orderIds, con.Connection));
                }
                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>
        /// Sets the fifteen parameters shared by the insert and the update. The UPDATE uses all of
        /// them, with Id and DomainId in its WHERE clause.
        /// </summary>
        private static void SetCmdParameters(WanakaOrder order, DataAccessCommand cmd)
        {
            cmd.SetParam("@Id", order.Id);
            // The domain always comes from the current context, never from the order.
            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
            cmd.SetParam("@WanakaOfferId", order.OfferId);
            cmd.SetParam("@FarmId", order.FarmId);
            cmd.SetParam("@HarvestYearId", order.HarvestYearId);
            // Written as a short 1 or 0, the inverse of the read in LoadWanakaOrders, where only 1
            // reads back as true.
            cmd.SetParam("@UsingDevice", (short)(order.UsingDevice ? 1 : 0));
            // Nullable ids and dates are passed as they stand, so a null value writes a null
            // column.
            cmd.SetParam("@DeviceBrandId", order.DeviceBrandId);
            cmd.SetParam("@DeviceId", order.DeviceId);
            cmd.SetParam("@FormatFileId", order.FormatFileId);
            cmd.SetParam("@WanakaStageGrowthId", order.WanakaStageGrowthId);
            // Three states survive the round trip: null is written as null, true as 1 and false as
            // 0. LoadWanakaOrders reads them back the same way.
            cmd.SetParam("@RiskOfLodging", order.RiskOfLodging.HasValue ? (short?)(order.RiskOfLodging.Value ? 1 : 0) : null);
            cmd.SetParam("@FirstDeliveryDate", order.FirstDeliveryDate);
            cmd.SetParam("@SecondDeliveryDate", order.SecondDeliveryDate);
            cmd.SetParam("@ThirdDeliveryDate", order.ThirdDeliveryDate);
            cmd.SetParam("@FourthDeliveryDate", order.FourthDeliveryDate);
        }

        private static void SaveOrderPlots(WanakaOrder order, ConnectBase connect, BusinessResult br)
        {
            // Nothing is written when the order has no plots, or when br already records a
            // failure. This check is what keeps plot rows out after a failed insert or update.
            if (order.OrderPlots == null || order.OrderPlots.Count == 0 || !br.IsSuccess)
            {
                return;
            }

            // One INSERT … SELECT writes a row for each plot id of the table parameter, all with
            // the order's id and the current domain.
            const string query = @"INSERT INTO PV.WanakaOrder_Plot (WanakaOrderId, PlotId, DomainId)
                                   SELECT @WanakaOrderId, Id, @DomainId FROM @PlotIds;";
            using (var con = new DataAccessSession<SqlDataExceptionHandlerWanakaOrderPlot>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    cmd.SetParam("@WanakaOrderId", order.Id);
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The plot ids are made distinct first, so an order listing plot P twice gets
                    // one row for P.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", order.OrderPlots.Select(plot => plot.PlotId).Distinct()));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                    con.Complete();
            }
        }

        /// <summary>
        /// Deletes every plot row of the given orders in the current domain. There is no early
        /// return, so an empty id list still runs a delete that matches nothing.
        /// </summary>
        private static void DeleteOrderPlots(IEnumerable<Guid> orderIds, ConnectBase connect, BusinessResult br)
        {
            const string query = @"DELETE FROM PV.WanakaOrder_Plot
                                    WHERE PV.WanakaOrder_Plot.WanakaOrderId IN (SELECT Id FROM @OrderIds)
                                      AND PV.WanakaOrder_Plot.DomainId = @DomainId;";
            using (var con = new DataAccessSession<SqlDataExceptionHandlerWanakaOrderPlot>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OrderIds", orderIds.Distinct()));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                    con.Complete();
            }
        }

        /// <summary>
        /// Takes the plots out of the Wanaka orders whose offer does not cover the botanical species their crop now has (a
        /// crop's species changed): the species of an offer are those of PV.WanakaOffer_BotanicalSpecies, linked to the offer
        /// or to its national offer.
        /// </summary>
        public static BusinessResult DeleteOrderPlotIfBotanicalSpeciesChanged(IReadOnlyCollection<Guid> plotIds, int botanicalSpeciesId, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            // A null or empty plot list returns success without running a query.
            if (plotIds == null || plotIds.Count == 0)
            {
                return br;
            }

            // The offer is joined on its id alone, so an order may point at a domain offer or at a
            // national one. The species links are read only from the domain given by
            // @LanlavikDomainId. When NationalId is null, IN compares against the offer's own id
            // only. An order whose offer row is not found is untouched, because of the inner join.
            // Example: plot P is in order O, whose offer F has NationalId N. If species 7 is
            // linked to N, P stays in O. If species 7 is linked to neither F nor N, P's row in O
            // is deleted.
            const string query = @"DELETE PV.WanakaOrder_Plot
                                    FROM PV.WanakaOrder_Plot
                                    INNER JOIN PV.WanakaOrder ON PV.WanakaOrder.Id = PV.WanakaOrder_Plot.WanakaOrderId
                                                             AND PV.WanakaOrder.DomainId = PV.WanakaOrder_Plot.DomainId
                                    INNER JOIN PV.WanakaOffer ON PV.WanakaOffer.Id = PV.WanakaOrder.WanakaOfferId
                                    WHERE PV.WanakaOrder_Plot.DomainId = @DomainId
                                      AND PV.WanakaOrder_Plot.PlotId IN (SELECT Id FROM @PlotIds)
                                      AND NOT EXISTS (SELECT 1 FROM PV.WanakaOffer_BotanicalSpecies
                                                       WHERE PV.WanakaOffer_BotanicalSpecies.DomainId = @LanlavikDomainId
                                                         AND PV.WanakaOffer_BotanicalSpecies.BotanicalSpeciesId = @BotanicalSpeciesId
                                                         AND PV.WanakaOffer_BotanicalSpecies.WanakaOfferId IN (PV.WanakaOffer.Id, PV.WanakaOffer.NationalId));";
            using (var con = new DataAccessSession<SqlDataExceptionHandlerWanakaOrderPlot>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds.Distinct()));
                    // The botanical species travels as an int parameter and is compared with
                    // BotanicalSpeciesId in the link table.
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpeciesId));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                    con.Complete();
            }
            return br;
        }

        /// <summary>
        /// A cut plot's orders go to the plots cut from it: each order of the cut plot gets the new plots, and the cut plot
        /// leaves its orders.
        /// </summary>
        public static BusinessResult UpdateCuttedOrderPlots(Guid cuttedPlotId, List<Lanlavik.PV.Common.Parcels.Plot.Plot> newPlots, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            // With no new plots the method returns without moving anything, so the cut plot keeps
            // its orders.
            if (newPlots == null || newPlots.Count == 0)
            {
                return br;
            }

            // Example: cut plot C is in orders O1 and O2, and the new plots are N1 and N2.
            // Afterwards the pairs (O1, N1), (O1, N2), (O2, N1) and (O2, N2) exist, and C is in no
            // order. The caller's connect is passed through to the session that MoveOrderPlots
            // opens.
            MoveOrderPlots(new[] { cuttedPlotId }, newPlots.Select(plot => plot.Id), connect, br);
            return br;
        }

        /// <summary>
        /// The orders of the plots merged into a plot go to that plot (once per order), and the merged plots leave them.
        /// </summary>
        public static BusinessResult UpdateMergedOrderPlots(Lanlavik.PV.Common.Parcels.Plot.Plot mergedPlot, List<Guid> deletedPlotIds, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            // A null merged plot, or no deleted plot at all, returns success with nothing moved.
            if (mergedPlot == null || deletedPlotIds == null || deletedPlotIds.Count == 0)
            {
                return br;
            }

            // Example: D1 is in O1, and D2 is in O1 and O2. The merged plot M ends up in O1 and O2
            // once each, because MoveOrderPlots inserts distinct pairs and skips any pair M
            // already has. D1 and D2 then leave both orders.
            MoveOrderPlots(deletedPlotIds, new[] { mergedPlot.Id }, connect, br);
            return br;
        }

        /// <summary>
        /// Takes the plots out of the orders (a plot deletion): out of the given orders only, or of every order when none
        /// is given.
        /// </summary>
        public static void DeleteOrderPlotsFromPlotIds(IEnumerable<Guid> plotIds, IEnumerable<Guid> orderIds, ConnectBase connect, BusinessResult businessResult)
        {
            // The plot ids are made distinct and materialized once, because the list is checked
            // for emptiness and then sent as a parameter. Null or empty plot ids do nothing.
            List<Guid> ids = plotIds?.Distinct().ToList();
            if (ids == null || ids.Count == 0)
            {
                return;
            }

            string query = @"DELETE FROM PV.WanakaOrder_Plot
                              WHERE PV.WanakaOrder_Plot.PlotId IN (SELECT Id FROM @PlotIds)
                                AND PV.WanakaOrder_Plot.DomainId = @DomainId";
            // Only a null orderIds means every order. An empty but non-null collection still adds
            // this clause with an empty table, so no row matches and nothing is deleted.
            if (orderIds != null)
            {
                query += " AND PV.WanakaOrder_Plot.WanakaOrderId IN (SELECT Id FROM @OrderIds)";
            }

            using (var con = new DataAccessSession<SqlDataExceptionHandlerWanakaOrderPlot>(connect, businessResult))
            {
                // The terminator is appended after the optional clause, so it always ends the full
                // statement.
                using (DataAccessCommand cmd = con.CreateSqlCommand(query + ";"))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", ids));
                    if (orderIds != null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OrderIds", orderIds.Distinct()));
                    }
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
                // The outcome goes into the caller's businessResult, which is also the result the
                // session was given; nothing is returned.
                if (businessResult.IsSuccess)
                    con.Complete();
            }
        }

        /// <summary>
        /// When the update changes the plot's crop, the plot leaves the orders whose offer does not cover the botanical
        /// species of its new crop (see <see cref="DeleteOrderPlotIfBotanicalSpeciesChanged"/>); a plot with no crop now
        /// leaves every order.
        /// </summary>
        public static BusinessResult DeleteOrderPlotIfPlotCropChanged(Lanlavik.PV.Common.Parcels.Plot.Plot plot, Lanlavik.PV.Common.Parcels.Plot.Plot oldPlot, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            // Nothing changes unless both versions have a crop and the crop id differs. A plot
            // that had no crop before keeps its orders even if it has one now. Two null crop ids
            // count as equal.
            if (plot?.PlotCrop == null || oldPlot?.PlotCrop == null || plot.PlotCrop.CropId == oldPlot.PlotCrop.CropId)
            {
                return br;
            }

            // A plot with no crop id, or with a crop but no botanical species, leaves every order,
            // because orderIds is passed as null and so no order restriction applies.
            if (plot.PlotCrop.CropId == null || plot.PlotCrop.BotanicalSpeciesId == null)
            {
                DeleteOrderPlotsFromPlotIds(new[] { plot.Id }, null, connect, br);
                return br;
            }

            // When the new crop has a species, the plot stays only in orders whose offer covers
            // it, and that call's own result is returned.
            return DeleteOrderPlotIfBotanicalSpeciesChanged(new[] { plot.Id }, plot.PlotCrop.BotanicalSpeciesId.Value, connect);
        }

        /// <summary>
        /// Copies every order link of the source plots to each destination plot, then removes the
        /// source plots' links. Both statements run in one command.
        /// </summary>
        private static void MoveOrderPlots(IEnumerable<Guid> sourcePlotIds, IEnumerable<Guid> destinationPlotIds, ConnectBase connect, BusinessResult br)
        {
            // The INSERT must run before the DELETE, because it reads the source rows that the
            // DELETE removes. DISTINCT stops two source plots of the same order from inserting the
            // same pair twice. NOT EXISTS skips pairs the destination already has.
            const string query = @"INSERT INTO PV.WanakaOrder_Plot (WanakaOrderId, PlotId, DomainId)
                                   SELECT DISTINCT Src.WanakaOrderId, Dst.Id, @DomainId
                                     FROM PV.WanakaOrder_Plot Src
                                          CROSS JOIN @DestinationPlotIds Dst
                                    WHERE Src.DomainId = @DomainId
                                      AND Src.PlotId IN (SELECT Id FROM @SourcePlotIds)
                                      AND NOT EXISTS (SELECT 1 FROM PV.WanakaOrder_Plot Existing
                                                       WHERE Existing.WanakaOrderId = Src.WanakaOrderId
                                                         AND Existing.PlotId = Dst.Id
                                                         AND Existing.DomainId = @DomainId);
                                   DELETE FROM PV.WanakaOrder_Plot
                                    WHERE PV.WanakaOrder_Plot.PlotId IN (SELECT Id FROM @SourcePlotIds)
                                      AND PV.WanakaOrder_Plot.DomainId = @DomainId;";
            using (var con = new DataAccessSession<SqlDataExceptionHandlerWanakaOrderPlot>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Both id lists are made distinct before becoming table parameters. An empty
                    // destination list inserts nothing, yet the DELETE still drops the source
                    // links, which is why the public callers return early on empty input.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SourcePlotIds", sourcePlotIds.Distinct()));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@DestinationPlotIds", destinationPlotIds.Distinct()));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                    con.Complete();
            }
        }

        /// <summary>The growth stages a Wanaka order can be made at (a list of the system, the same for every domain).</summary>
        public static BusinessResult<List<WanakaStageGrowth>> LoadWanakaStageGrowths(ConnectBase connect)
        {
            // The query has no domain filter and takes no parameter, so every domain reads the
            // same rows. Each row maps to an Id and a Name.
            return LoadLookups(@"SELECT Id, Name FROM PV_System.WanakaStageGrowth;", connect,
                               reader => new WanakaStageGrowth { Id = reader.GetValue<int>("Id"), Name = reader.GetStringValue("Name") });
        }

        /// <summary>The organic intake frequencies a Wanaka order can give (a list of the system).</summary>
        public static BusinessResult<List<WanakaOrganicIntakeFreq>> LoadWanakaOrganicIntakeFreqs(ConnectBase connect)
        {
            // Same shape as the growth stages: a parameterless read of Id and Name through
            // LoadLookups.
            return LoadLookups(@"SELECT Id, Name FROM PV_System.WanakaOrganicIntakeFreq;", connect,
                               reader => new WanakaOrganicIntakeFreq { Id = reader.GetValue<int>("Id"), Name = reader.GetStringValue("Name") });
        }

        /// <summary>
        /// The organic fertilizers a Wanaka order can name (a list of the system), each with the offers of the current
        /// domain it can be ordered with: the links are the Lanlavik domain's (as the offers' botanical species), and a
        /// domain's offer takes the fertilizers of the national offer it copies.
        /// </summary>
        public static BusinessResult<List<WanakaOrganicFertilizer>> LoadWanakaOrganicFertilizers(ConnectBase connect)
        {
            // Each fertilizer starts with an empty WanakaOfferIds list so the links below can be
            // added. A failed read returns before the link query runs.
            BusinessResult<List<WanakaOrganicFertilizer>> br = LoadLookups(@"SELECT Id, Name FROM PV_System.WanakaOrganicFertilizer;", connect,
                reader => new WanakaOrganicFertilizer { Id = reader.GetValue<int>("Id"), Name = reader.GetStringValue("Name"), WanakaOfferIds = new List<Guid>() });
            if (!br.IsSuccess)
            {
                return br;
            }

            // Ids in PV_System.WanakaOrganicFertilizer must be unique, as ToDictionary throws on a
            // repeated key.
            Dictionary<int, WanakaOrganicFertilizer> fertilizersById = br.Value.ToDictionary(fertilizer => fertilizer.Id);
            // Both the current domain's offers and the offers of the @LanlavikDomainId domain are
            // listed. ISNULL picks the national offer when NationalId is set, and the offer itself
            // otherwise. Example: domain offer D has NationalId N, and there is a link (N,
            // fertilizer 3). Fertilizer 3 then gets both offer ids D and N, with N listed through
            // its own row.
            const string query = @"SELECT PV.WanakaOffer.Id AS WanakaOfferId, WO_F.WanakaOrganicFertilizerId
                                     FROM PV.WanakaOffer
                                          INNER JOIN PV.WanakaOffer_WanakaOrganicFertilizer WO_F
                                                  ON WO_F.WanakaOfferId = ISNULL(PV.WanakaOffer.NationalId, PV.WanakaOffer.Id)
                                                 AND WO_F.DomainId = @LanlavikDomainId
                                    WHERE PV.WanakaOffer.DomainId IN (@DomainId, @LanlavikDomainId);";
            // The same br is used, so a failure here leaves a failed result whose fertilizers may
            // hold only some of their offer ids.
            using (var con = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A link to a fertilizer id that is absent from the system list is
                            // skipped.
                            if (fertilizersById.TryGetValue(reader.GetValue<int>("WanakaOrganicFertilizerId"), out WanakaOrganicFertilizer fertilizer))
                            {
                                // One offer id is added per link row, so each fertilizer collects
                                // the ids of every offer linked to it.
                                fertilizer.WanakaOfferIds.Add(reader.GetGuidValue("WanakaOfferId"));
                            }
                        }
                    }
                }
                if (br.IsSuccess)
                    con.Complete();
            }

            return br;
        }

        /// <summary>
        /// Runs a parameterless query and maps each row with read, so only queries without
        /// parameters fit. An empty table yields success with an empty list.
        /// </summary>
        private static BusinessResult<List<T>> LoadLookups<T>(string query, ConnectBase connect, Func<DataAccessReaderResult, T> read)
        {
            var br = new BusinessResult<List<T>> { Value = new List<T>() };
            using (var con = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = con.CreateSqlCommand(query))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            br.Value.Add(read(reader));
                        }
                    }
                }
                if (br.IsSuccess)
                    con.Complete();
            }

            return br;
        }
    }
}

/*
 * Serves the plot synthesis screens. Most public methods check their parameters and pass the call
 * to PlotSynthesisDalService. The harvest cockpit path does its own work. ComputeHarvestData opens
 * one data-access session and checks a right. It then resolves the plot ids matched by the filter
 * across harvest years, finds the harvests linked to those plots' supports, loads them, sums the
 * worked surface per harvest, and builds cockpit items from stock, price and unit-price data. The
 * private helpers open their own DataAccessSession on the connection passed in and share one
 * BusinessResult, so an error recorded by one step makes later IsSuccess checks stop the chain
 * before the outer session is completed.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Engine.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using DataAccessSession = Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Service de synthèse d'une parcelle.
    /// </summary>
    public class PlotSynthesisService : ServiceBase, IPlotSynthesisService
    {
        /// <summary>
        /// Permet de charger les données de productivité d'une parcelle: Collection des caractéristiques par espèce culture.
        /// </summary>
        public BusinessResult<CropEconomicItemCollection> ComputeEconomicData(PlotFilter filter, Guid yearId, bool hasEconomicModule)
        {
            // Collects the results of both DAL calls, so an error from either one reaches the
            // caller.
            BusinessResult<CropEconomicItemCollection> br = new BusinessResult<CropEconomicItemCollection>();

            ParameterHelper.CheckNullParameter(filter.DefaultFilterSettings.FarmIds, "filter.DefaultFilterSettings.FarmIds");
            ParameterHelper.CheckNullParameter(yearId, "yearId");

            // Support ids are fetched and merged so that a failure there ends the method before
            // the crop items are loaded.
            BusinessResult<List<Guid>> supIds = PlotSynthesisDalService.GetSupportIds(filter.DefaultFilterSettings.FarmIds, yearId, null);
            br.Merge(supIds);
            if (!br.IsSuccess)
                return br;

            BusinessResult<CropEconomicItemCollection> result = PlotSynthesisDalService.LoadCropEconomicItems(filter, yearId, hasEconomicModule);
            br.Merge(result);
            // The value is copied even when the load reported errors; the caller must check
            // IsSuccess before using it.
            br.Value = result.Value;
            return br;
        }

        /// <summary>
        /// Runs ComputeHarvestData for the harvest year before the filter's year. When there is no
        /// earlier year, it returns a fresh BusinessResult with no value set.
        /// </summary>
        public BusinessResult<List<HarvestCockpitItem>> ComputePreviousHarvestData(Guid farmId, PlotFilter currentPlotFilter)
        {
            // The lookup result's Value is read directly as a nullable id; its success flag is not
            // checked here.
            var previousHarvestYearId = HarvestYearDalService.GetPreviousHarvestYearId(currentPlotFilter.DefaultFilterSettings.HarvestYearId, null).Value;
            if(previousHarvestYearId != null)
            {
                // Writes into the caller's filter, so after this call the caller's filter points
                // at the previous harvest year.
                currentPlotFilter.DefaultFilterSettings.HarvestYearId = previousHarvestYearId.Value;
                return ComputeHarvestData(farmId, currentPlotFilter);
            }
            return new BusinessResult<List<HarvestCockpitItem>>();
        }

        /// <summary>
        /// Calcul du stock de production et prix moyen
        /// </summary>
        public BusinessResult<List<HarvestCockpitItem>> ComputeHarvestData(Guid farmId, PlotFilter plotFilter)
        {
            BusinessResult<List<HarvestCockpitItem>> br = new BusinessResult<List<HarvestCockpitItem>>();
            // Starts with an empty list, so the early return on a missing right gives the caller
            // an empty list.
            br.Value = new List<HarvestCockpitItem>();
            using (DataAccessSession session = new DataAccessSession(br))
            {
                // The calculation runs only if the named function is found and grants some right.
                // Otherwise the empty list is returned and the session is never completed.
                var func = ComputeRightDalService.GetFunctions(session.Connection, br, false).GetFunction("276");
                if (func == null || func.RightType == RightType.None)
                {
                    return br;
                }

                var plotIds = GetPlotIds(plotFilter, session);

                // Harvests are found through the supports of the plots, not from the filter
                // directly.
                var harvestIds = GetPlotHarvestIds(session.Connection, plotIds, br);

                var harvests = new HarvestLoader(br, session.Connection).GetHarvests(harvestIds);
                // Uses the ids of the harvests the loader actually returned, so a harvest id with
                // no loaded harvest gets no surface.
                var workedSurfaces = GetHarvestWorkedSurface(farmId, plotFilter.DefaultFilterSettings.HarvestYearId, harvests.HarvestIds, plotIds, session.Connection, br);


                // Only ExecCalc is timed. The metric is sent even when the calculation recorded an
                // error.
                var sendDiagnostic = Stopwatch.StartNew();
                var result = ExecCalc(plotFilter.DefaultFilterSettings.HarvestYearId, farmId, harvests, plotIds, workedSurfaces, session.Connection as Progiciel.Data.Connect, br);
                sendDiagnostic.Stop();
                SendDiagnostic(sendDiagnostic, harvestIds.Count);


                // On failure, the session is disposed without Complete and the value stays the
                // empty list.
                if (!br.IsSuccess)
                {
                    return br;
                }

                br.Value = result;
                session.Complete();
            }
            return br;
        }

        /// <summary>
        /// Clones the filter so that building the query cannot change the caller's filter. Every
        /// harvest year id returned for the filter's year is added to the builder, and each
        /// matching plot id is read back. If the clone is not a PlotFilter, an empty list is
        /// returned.
        /// </summary>
        private static List<Guid> GetPlotIds(PlotFilter filter, DataAccessSession session)
        {
            var copyFilter = filter.Clone() as PlotFilter;

            List<Guid> plotIds = new List<Guid>();

            String query = String.Empty;
            if (copyFilter != null)
            {
                // The success flag of this lookup is not checked; its Value is enumerated below.
                BusinessResult<List<Guid>> harvestYearIds = HarvestYearDalService.GetAllPreviousHarvestYearIds(copyFilter.DefaultFilterSettings.HarvestYearId, session.Connection);
                PlotQueryBuilder query2 = new PlotQueryBuilder();
                // Only the plot id column is selected, and it is read back below under the column
                // name "Id".
                query2.Fields.Set("PV.Plot.Id");
                PlotFilterHelper.SetFilterNoSync(query2, copyFilter);
                foreach (Guid item in harvestYearIds.Value)
                {
                    query2.HarvestYearIds.Add(item);
                }
                query2.Build();
                query = query2.Query;

                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // Parameters are copied after Build, which produces both the SQL text and its
                    // parameter values.
                    query2.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult rdr = cmd.ExecuteReader())
                    {
                        while(rdr.Read())
                        {
                            plotIds.Add(rdr.GetGuidValue("Id"));
                        }
                    }
                }
            }
            return plotIds;
        }

        /// <summary>
        /// Turns the stock and price results into cockpit items. The method returns an empty list
        /// if any earlier step, or the stock and price load, has already failed. Unit price and
        /// worked surface are matched to each result by harvest id. Items whose eight stock figures
        /// are all zero are dropped.
        /// </summary>
        private static List<HarvestCockpitItem> ExecCalc(Guid harvestYearId, Guid farmId, Harvests harvests, List<Guid> plotIds, Dictionary<Guid, decimal> workedSurface, Progiciel.Data.Connect connect, BusinessResult br)
        {
            if (!br.IsSuccess)
            {
                return new List<HarvestCockpitItem>();
            }

            var harvestStockPriceResult = PlotSynthesisDalService.ComputeHarvestStockPriceDatas(harvestYearId, farmId, harvests, plotIds, connect, br);
            if (!br.IsSuccess)
            {
                return new List<HarvestCockpitItem>();
            }

            // Unit prices are requested for the ids of the loaded harvests and keyed by harvest
            // id.
            Dictionary<Guid, decimal?> unitPrices = GetHarvestUnitPrice(harvestYearId, farmId, harvests.Content.Select(h => h.Id).ToList(), br, connect);

            List<HarvestCockpitItem> result = new List<HarvestCockpitItem>();
            foreach (HarvestStockPriceResult r in harvestStockPriceResult)
            {
                var econoItem = new HarvestCockpitItem();
                econoItem.Stock = new HarvestCockpitItemStockDetail();
                econoItem.Price = new HarvestCockpitItemPriceDetail();
                econoItem.Stock.BeginStock = r.Stock.BeginStock;
                econoItem.Stock.EndingStock = r.Stock.EndingStock;
                econoItem.HarvestId = r.Stock.Harvest.Id;
                econoItem.YearId = r.Stock.HarvestYear.YearId;
                econoItem.HarvestName = r.Stock.Harvest.Name;
                econoItem.UnitId = r.Stock.Harvest.Unit.Id;
                econoItem.Stock.PickedInvoice = r.Stock.PickedInvoice;
                econoItem.Stock.AutoConsumedInvoice = r.Stock.AutoConsumedInvoice;
                econoItem.Stock.DeliveredInvoice = r.Stock.DeliveredInvoice;
                econoItem.Stock.StockedInvoice = r.Stock.StockedInvoice;
                econoItem.Stock.DeliveredAction = r.Stock.DeliveredAction;
                econoItem.Stock.StockedAction = r.Stock.StockedAction;
                // A missing average price becomes 0, so the item always carries a number.
                econoItem.Price.AveragePrice = r.Price.AveragePrice.HasValue ? r.Price.AveragePrice.Value : 0;
                // The unit price is looked up by the price record's harvest id. When there is no
                // row or the stored price is null, AverageUnitPrice keeps its default.
                if(unitPrices.ContainsKey(r.Price.Harvest.Id))
                {
                    if (unitPrices[r.Price.Harvest.Id].HasValue)
                    {
                        econoItem.Price.AverageUnitPrice = unitPrices[r.Price.Harvest.Id].Value;
                    }
                }
                // A harvest with no worked-surface row gets a total surface of 0.
                econoItem.TotalWorkedSurface = workedSurface.ContainsKey(r.Stock.Harvest.Id) ? workedSurface[r.Stock.Harvest.Id] : 0;
                // Example: begin stock 0, ending stock 0 and every invoice and action figure 0
                // means the item is skipped, even if it has a price or a worked surface. Any one
                // non-zero figure keeps it.
                if (econoItem.Stock.BeginStock != 0 || econoItem.Stock.EndingStock != 0 || econoItem.Stock.StockedAction != 0 || econoItem.Stock.DeliveredAction != 0 || econoItem.Stock.StockedInvoice != 0 || econoItem.Stock.DeliveredInvoice != 0 || econoItem.Stock.PickedInvoice != 0 || econoItem.Stock.AutoConsumedInvoice != 0)
                {
                    result.Add(econoItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the stored price for each harvest in the given set, limited to the current domain,
        /// farm and harvest year. The session is completed only if nothing failed.
        /// </summary>
        private static Dictionary<Guid, decimal?> GetHarvestUnitPrice(Guid harvestYearId, Guid farmId, List<Guid> harvestIds, BusinessResult br, Progiciel.Data.Connect connect)
        {
            var query =
"SELECT\r\n    Price,\r\n    HarvestId\r\nFROM PV.HarvestPrice\r\nWHERE HarvestYearId = @HarvestYearId\r\nAND HarvestId in (Select Id From @HarvestIds)\r\nAND FarmId = @FarmId\r\nAND DomainId = @DomainId;";

            Dictionary<Guid, decimal?> result = new Dictionary<Guid, decimal?>();
            using (DataAccessSession session = new DataAccessSession(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The harvest ids are sent as a table parameter, which the query reads with a
                    // sub-select.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                    cmd.SetParam("@FarmId", farmId);
                    cmd.SetParam("@HarvestYearId", harvestYearId);
                    using (DataAccessReaderResult rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // The indexer is used, so if two rows share a harvest id the last one
                            // read wins instead of throwing.
                            result[SqlQueryService.GetGuidFromDataReader(rdr, "HarvestId")] = SqlQueryService.GetDecimalFromDataReader(rdr, "Price");
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        private static void SendDiagnostic(Stopwatch chrono, int harvestCount)
        {
            TraceMetricParameters parameters = new TraceMetricParameters();
            // The invariant culture keeps the count's text the same whatever the thread culture
            // is.
            parameters.SetProperty("HarvestCount", harvestCount.ToString(CultureInfo.InvariantCulture));
            // The duration is reported in seconds under a fixed metric name.
            Lanlavik.Diagnostics.Trace.TrackMetric("PlotSynthesisService.ComputeHarvestData", chrono.Elapsed.TotalSeconds, parameters);
        }

        /// <summary>
        /// Returns the distinct harvest ids attached to the supports of the given plots in the
        /// current domain. The query's DISTINCT and the HashSet both remove duplicates. An empty
        /// plot list gives an empty set.
        /// </summary>
        private static HashSet<Guid> GetPlotHarvestIds(Data.ConnectBase connect, List<Guid> plotIds, BusinessResult br)
        {
            var query =
@"SELECT Distinct ash.HarvestId
FROM PV.ActionSupport_Harvest ASH
INNER JOIN PV.Plot ON PV.Plot.SupportId = ASH.SupportId AND ASH.DomainId = PV.Plot.DomainId
WHERE ASH.DomainId = @DomainId
AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)  ";

            HashSet<Guid> result = new HashSet<Guid>();
            using (DataAccessSession session = new DataAccessSession(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    using (DataAccessReaderResult rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            result.Add(SqlQueryService.GetGuidFromDataReader(rdr, "HarvestId"));
                        }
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
        /// Sums ActionSupport.WorkedSurface per harvest. Only actions of the given harvest year and
        /// status are counted, on the given farm's plots, for the given harvest ids. The filters
        /// sit in the last join's ON clause, which restricts rows the same way as a WHERE clause
        /// because every join is an inner join.
        /// </summary>
        private static Dictionary<Guid, decimal> GetHarvestWorkedSurface(Guid farmId, Guid harvestYearId, HashSet<Guid> harvestIds, List<Guid> plotIds, Data.ConnectBase connect, BusinessResult br)
        {
            var query =
@"SELECT PV.ActionHarvest.HarvestId, SUM(PV.ActionSupport.WorkedSurface) as WorkedSurface
FROM PV.ActionSupport 
 INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId
 INNER JOIN PV.ActionHarvest ON PV.ActionHarvest.ActionId = PV.Action.Id AND PV.ActionHarvest.DomainId = PV.Action.DomainId
 INNER JOIN PV.Support ON PV.Support.Id = PV.ActionSupport.SupportId AND PV.Support.DomainId = PV.ActionSupport.DomainId 
 INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.Support.Id AND PV.Support.DomainId = PV.Plot.DomainId 
AND PV.Plot.FarmId = @FarmId
AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)
AND PV.Action.HarvestYearId = @HarvestYearId
AND PV.ActionSupport.DomainId = @DomainId
AND PV.Action.ActionStatusId = @ActionStatus
AND PV.ActionHarvest.HarvestId IN (SELECT Id FROM @Ids)
GROUP BY PV.ActionHarvest.HarvestId
";
            Dictionary<Guid, decimal> result = new Dictionary<Guid, decimal>();
            using (DataAccessSession session = new DataAccessSession(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@FarmId", farmId);
                    cmd.SetParam("@HarvestYearId", harvestYearId);
                    // Only actions whose status id equals 1 are counted.
                    cmd.SetParam("@ActionStatus", 1);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", harvestIds));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    using (DataAccessReaderResult rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // GROUP BY gives one row per harvest, so Add cannot hit a duplicate
                            // key. 0 is passed as the fallback value for the sum.
                            result.Add(rdr.GetGuidValue("HarvestId"), rdr.GetValue<decimal>("WorkedSurface", 0));
                        }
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
        /// Permet de charger les données de productivité d'une parcelle: Collection des caractéristiques par espèce culture.
        /// </summary>
        public BusinessResult<CropEconomicItemCollection> LoadCropEconomicItems(PlotFilter filter, Guid yearId, bool hasEconomicModule)
        {
            // Validates the filter and forwards directly. Unlike ComputeEconomicData, it does not
            // fetch support ids first.
            ParameterHelper.CheckNullParameter(filter.DefaultFilterSettings.FarmIds, "farmIds");
            ParameterHelper.CheckNullParameter(filter.DefaultFilterSettings.HarvestYearId, "harvestYear");
            return PlotSynthesisDalService.LoadCropEconomicItems(filter, yearId, hasEconomicModule);
        }

        /// <summary>
        /// Permet de charger les IFT d'une parcelle par espèce culture.
        /// </summary>
        public BusinessResult<CropTFICollection> LoadCropTFIs(PlotFilter filter)
        {
            // Rejects a null filter before the DAL call. LoadCropYieldEvolutions below does no
            // such check.
            ParameterHelper.CheckNullParameter(filter, "filter");

            return PlotSynthesisDalService.LoadCropTFIs(filter);
        }

        /// <summary>
        /// Permet de charger l'évolution des rendements d'une parcelle par espèce culture.
        /// </summary>
        public BusinessResult<CropYieldEvolutionCollection> LoadCropYieldEvolutions(PlotFilter filter)
        {
            return PlotSynthesisDalService.LoadCropYieldEvolutions(filter);
        }

        /// <summary>
        /// Charge les paramètres de représentation synthétique de la parcelle associés au compte général courant.
        /// </summary>
        public BusinessResult<PlotSynthesisSettings> LoadPlotSynthesisSettings()
        {
            // Loads the settings stored at the General context level for the current third party,
            // inside one session. The session is completed only on success.
            BusinessResult<PlotSynthesisSettings> makerSubMaker = new BusinessResult<PlotSynthesisSettings>();
            using (DataAccessSession session = new DataAccessSession(makerSubMaker))
            {
                // Stops before loading settings if resolving the current third party recorded an
                // error.
                var crrTId = PVContextService.GetCurrentThird(session.Connection, makerSubMaker);
                if (!makerSubMaker.IsSuccess)
                    return makerSubMaker;

                makerSubMaker.Value = PlotSynthesisDalService.LoadPlotSynthesisSettings(PVContextLevel.General, crrTId, session.Connection, makerSubMaker);

                if (makerSubMaker.IsSuccess)
                {
                    session.Complete();
                }
            }

            return makerSubMaker;
        }

        /// <summary>
        /// Met a jour le paramétrage de représentation synthétique de la parcelle paramétré.
        /// </summary>
        public BusinessResult UpdatePlotSynthesisSettings(PlotSynthesisSettings plotSynthesisSettings)
        {
            BusinessResult<PlotSynthesisSettings> br = new BusinessResult<PlotSynthesisSettings>();
            // No connection is passed here, unlike LoadPlotSynthesisSettings, which passes its
            // session connection.
            var thirdPartyId = PVContextService.GetCurrentThird(null, br);
            // An empty third-party id returns br without adding an error, so nothing is updated
            // and the caller can still see success.
            if (!br.IsSuccess || GuidHelper.IsEqual(thirdPartyId, Guid.Empty))
                return br;

            // The DAL result is returned directly; anything held in br is not carried into it.
            return PlotSynthesisDalService.UpdatePlotSynthesisSettings(thirdPartyId, plotSynthesisSettings);
        }

        /// <summary>
        /// Charge les paramètres d'affichage de TFI et/ou de HTFI avec les valeurs de référence de rendement et de surface de parcelle
        /// pour calcul selon le niveau d'utilisateur ou de simulation (indépendement de l'affichage)
        /// </summary>
        public BusinessResult<OperationItemHarvestYear> LoadOperationItemHarvestYear(PlotFilter filter, decimal yieldUnitConversion, decimal plotUnitConversion)
        {
            // The conversion factors are passed through unchanged for the DAL to apply.
            return PlotSynthesisDalService.LoadOperationItemHarvestYear(filter, yieldUnitConversion, plotUnitConversion);
        }

        /// <summary>
        /// Permet de charger les les lignes de l'entête d'affichage de TFI et/ou de HTFI à partir de la config de TFI,
        /// de la config TFI modifié/copié et selon les catégories du superviseur.
        /// </summary>
        public BusinessResult<List<OperationItemLegend>> LoadOperationItemLegend()
        {
            // Takes no filter; the legend rows are built entirely by the DAL call.
            return PlotSynthesisDalService.LoadOperationItemLegend();
        }
    }
}

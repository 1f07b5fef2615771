/*
 * Reads plot data from the SQL database to feed a plot synthesis: per-crop surfaces, yields and
 * economic totals, per-crop treatment frequency doses, up to seven years of yield per crop, a
 * crop, variety and operation tree of costs and durations, an operation-kind colour legend, and
 * per-third synthesis settings. Public methods open a DataAccessSession bound to a BusinessResult,
 * build SQL from a PlotFilter through shared join, where and parameter helpers that must stay in
 * step so every placeholder gets a value, then map the rows into result objects. Failures travel
 * through merged BusinessResults, and most methods mark the session complete only on success.
 * Harvest stock and price are delegated to engine computers.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Engine.Economic;
    using Lanlavik.PV.Engine.Economic.Harvest;
    using Lanlavik.PV.Engine.Economic.Harvest.Conteneur;
    using Lanlavik.PV.Engine.Economic.Margin;
    using Lanlavik.PV.Engine.Economic.Utility;
    using Lanlavik.Progiciel.Data;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Globalization;
    using System.Text;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Core.List.Unit;
    using ActionStatuses = Lanlavik.PV.Common.Action.ActionStatuses;

    /// <summary>Service de synthèse des parcelles : couche DAL</summary>
    public static class PlotSynthesisDalService
    {
        /// <summary>
        /// Colour used when a row has no crop: it replaces a null CropColor in AddCropEconomicItem
        /// and is given to the crop node built for an empty crop id in
        /// GetOperationItemHarvestYearFromDataReader.
        /// </summary>
        private const int _noCropColor = -2829100;

        #region ComputeHarvestStockPriceDatas

        /// <summary>
        /// Computes a stock and a price for each harvest that moved in the given harvest year. The
        /// movement loader is given the harvests, the plot ids and every harvest year, then loads
        /// movements for the ids returned by the current year's PreviousHarvestYearIds, restricted
        /// to the given harvests and farm. Both computers read the same movement set. Entries carry
        /// only Stock and Price and follow the order of harvests.Content, with no entry for a
        /// harvest that has no movement in the current year.
        /// </summary>
        public static List<HarvestStockPriceResult> ComputeHarvestStockPriceDatas(Guid harvestYearId, Guid farmId, Harvests harvests, List<Guid> plotIds, Progiciel.Data.Connect connect, BusinessResult br)
        {
            var result = new List<HarvestStockPriceResult>();

            // The full harvest year collection is loaded once; it is handed to the loader and also
            // used to look up the current year by id.
            var harverstYears = new HarvestYearLoader(br, connect).GetHarvestYears();

            var loader = new MovementLoader(br, connect);
            loader.Harvests = harvests;
            loader.PlotIds = plotIds;
            loader.HarvestYears = harverstYears;

            var currentHarvestYear = harverstYears.Get(harvestYearId);
            var previousHarvestYear = currentHarvestYear.PreviousHarvestYearIds().ToList();

            var movements = loader.Load(previousHarvestYear, harvests.HarvestIds, farmId);

            // When the loaded movements contain no harvest at all, no computer is built and the
            // empty list is returned.
            if (!movements.Harvests().Any()) return result;

            var stockComputer = new HarvestStockComputer();
            stockComputer.Movements = movements;
            var priceComputer = new HarvestPriceComputer();
            priceComputer.Movements = movements;

            foreach (var harvest in harvests.Content)
            {
                // Harvests with no movement for the current year are skipped, so the result can be
                // shorter than harvests.Content. The stock computer also receives the movements as
                // an argument, while the price computer relies on the property set above.
                if (movements.Get(harvest, currentHarvestYear) != null)
                {
                    var stock = stockComputer.Compute(harvest, harverstYears.Get(harvestYearId), movements);
                    var price = priceComputer.Compute(harvest, farmId, harverstYears.Get(harvestYearId));

                    result.Add(new HarvestStockPriceResult { Stock = stock, Price = price });
                }
            }

            return result;
        }


        #endregion ComputeHarvestStockPriceDatas

        /// <summary>
        /// Returns the SupportId of every plot whose FarmId is in farmIds and whose HarvestYearId
        /// equals harvestYear, with no de-duplication or ordering; the farm ids go in as a table
        /// parameter. The session runs on the caller's connection and is not marked complete here.
        /// </summary>
        public static BusinessResult<List<Guid>> GetSupportIds(List<Guid> farmIds, Guid harvestYear, ConnectBase connect)
        {
            var br = new BusinessResult<List<Guid>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                List<Guid> supportIds = new List<Guid>();
                const string query = @"
                        SELECT SupportId FROM PV.Plot
                        WHERE FarmId IN (SELECT Id FROM @farmIds) AND
                        HarvestYearId = @harvestYear;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIds", farmIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@harvestYear", harvestYear));

                    using (var dataReader = command.ExecuteReader())
                    {
                        // A failure already recorded in br, for instance by the session's
                        // exception handler while executing, returns at once and leaves Value
                        // unset rather than holding an empty list.
                        if (!br.IsSuccess)
                            return br;

                        while (dataReader.Read())
                        {
                            supportIds.Add(dataReader.GetGuidValue("SupportId"));
                        }
                    }

                    br.Value = supportIds;
                }
            }

            return br;
        }

        private static Dictionary<Guid, List<Guid>> LoadPreviousUndersownPlot(HashSet<Guid> mainPlotIds, DataAccessSession<SqlDataExceptionHandlerPlot> session)
        {
            Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();

            const string query = @"
SELECT
    PV.Plot.Id as PlotId, 
    PV.Plot.SupportId,
    PV.Plot.MainPlotId
FROM PV.Plot
WHERE
    PV.Plot.PVPlotKindId = @Previous
    AND PV.Plot.MainPlotId in (Select id from @MainPlotIds)
    AND PV.Plot.DomainId = @DomainId;";

            using (var command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MainPlotIds", mainPlotIds));

                command.Parameters.Add(SqlQueryService.CreateIntParameter("@Previous", (int)PVPlotKinds.Undersown));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // Rows are grouped by MainPlotId; a main plot met again gets its list
                        // extended, so one main plot can carry several supports.
                        var supportId = dataReader.GetValue<Guid>("SupportId");
                        var mainPlotId = dataReader.GetValue<Guid>("MainPlotId");

                        if (result.ContainsKey(mainPlotId))
                        {
                            result[mainPlotId].Add(supportId);
                        }
                        else
                        {
                            result.Add(mainPlotId, new List<Guid> { supportId });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the per-crop synthesis lines for the plots matching filter in the year yearId.
        /// One row per matching plot is read and bucketed by crop id in AddCropEconomicItem, then
        /// ComputeCropEconomicItemDatas merges each bucket into one CropEconomicItem, adding
        /// economic totals when hasEconomicModule is true. Plots without a crop fall into the
        /// Guid.Empty bucket. When no row matches, Value stays unset and the session is still
        /// completed if br is successful.
        /// </summary>
        public static BusinessResult<CropEconomicItemCollection> LoadCropEconomicItems(PlotFilter filter, Guid yearId, bool hasEconomicModule)
        {
            BusinessResult<CropEconomicItemCollection> br = new BusinessResult<CropEconomicItemCollection>();

            // dictionnaire central, contient les datas demandées pour le contrat, organisé par cropId
            var cropIds = new Dictionary<Guid, List<CropEconomicItemEntity>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(br))
            {
                // Surfaces are divided by this conversion, taken from the unit configured for area
                // surfaces, before being summed; it is read on the session's connection before the
                // main query runs.
                var unitConversion = GetPlotUnitConversionValue(br, (Progiciel.Data.Connect)session.Connection);

                PlotQueryBuilder builder = new PlotQueryBuilder();
                builder.Fields.Set("PV.HarvestYear.YearId");
                // Only the builder's Where text and parameters are used below; the FROM clause and
                // joins are written by hand so that the column aliases read by AddCropEconomicItem
                // exist.
                PlotFilterHelper.SetFilterNoSync(builder, filter);
                builder.Build();

                string query = @"
                    SELECT
                        B.BackgroundColor as CropColor,
                        H.Id as CropId,
                        H.Name as CropName,
                        PV.Plot.PVPlotKindId as PVPlotKindId,
                        PV.Plot.Id as PlotId, 
                        PV.Plot.SupportId, 
                        PV.Plot.IsRealizedYieldLocked as IsRealizedYieldLocked, ";
                // The surface columns exist only for the visible kinds, and AddCropEconomicItem
                // reads them under the same two tests, so both places must change together. A plot
                // of another kind gets 0 in the column and adds nothing to that surface.
                if (filter.PlotFilterSettings.IsMainPlotVisible == 1)
                {
                    query += $"CASE WHEN PV.Plot.PVPlotKindId = {(int)PVPlotKinds.Main} THEN PV.Plot.Surface ELSE 0 END as MainSurface,";
                }
                if (filter.PlotFilterSettings.IsSecondaryPlotVisible == 1)
                {
                    query += $"CASE WHEN PV.Plot.PVPlotKindId = {(int)PVPlotKinds.Secondary} THEN PV.Plot.Surface ELSE 0 END as SecondarySurface,";
                }
                // The unit id prefers RealizedYieldUnitId and falls back to YieldUnitId, while the
                // conversion and the symbols come from the unit joined on YieldUnitId. That unit
                // may belong either to the current domain or to the Lanlavik domain.
                query += @"ISNULL(PV.Plot.RealizedYieldUnitId, PV.Plot.YieldUnitId) as RealizedYieldUnitId,
                    PV.Plot.RealizedYield as RealizedYield,
                    U.Conversion as UnitConversion,
                    U.Symbol as UnitSymbol, " + SqlQueryService.GetResourceString("U.SymbolResourceId", "HarvestUnitSymbol") + @"
                    FROM PV.Plot
                    inner join PV_System.PVPlotKind PVPK on PV.Plot.PVPlotKindId = PVPK.Id AND PVPK.DomainId = @LanlavikDomainId
                    inner join PV.HarvestYear HY on PV.Plot.HarvestYearId = HY.Id AND PV.Plot.DomainId = HY.DomainId
";
                // The PAC table is inner-joined only when PAC crop ids are filtered on, so only
                // then are plots without a PlotPAC row dropped; a plot with several PlotPAC rows
                // then comes back on several rows, which ComputeCropEconomicItemDatas counts once
                // per plot for surfaces.
                if (filter.PACCropIds != null && filter.PACCropIds.Count > 0)
                {
                    query += @" inner join PV.PlotPAC ON PV.PlotPac.PlotPACId = PV.Plot.Id AND PV.PlotPac.DomainId = PV.Plot.DomainId
";
                }

                // le join qui permet de récupérer les marrons glacés sera le même en fonction du filtre
                query += @"left outer join PV.Crop C on PV.Plot.CropId = C.CropId AND PV.Plot.DomainId = C.DomainId
                    left outer join PV.Harvest H on PV.Plot.CropId = H.Id AND PV.Plot.DomainId = H.DomainId
                    left outer join PV.SurfaceAspect SA on C.AspectId = SA.SurfaceAspectId AND PV.Plot.DomainId = SA.DomainId
                    left outer join PV.Brush B on SA.BrushId = B.Id AND PV.Plot.DomainId = B.DomainId
                    left outer join PV.Unit U on U.Id = PV.Plot.YieldUnitId AND (U.DomainId = @LanlavikDomainId OR U.DomainId = @DomainId)
                    ";

                // The builder writes the harvest year test against @HarvestYearId; that exact text
                // is swapped so the year comes from the yearId argument bound as @YearId.
                // String.Replace needs a character-for-character match, so this literal and the
                // builder's wording must agree.
                query += builder.Where.Replace("AND PV.Plot.HarvestYearId = @HarvestYearId", "AND PV.Plot.HarvestYearId = @YearId");

                // Ordering by crop is not needed for the grouping, since rows are bucketed through
                // a dictionary keyed by crop id.
                query += " Order by H.Id;";

                using (var command = session.CreateSqlCommand(query))
                {
                    // The builder's own parameters go in first, then @YearId and
                    // @LanlavikDomainId, which only the hand-written text uses.
                    builder.CopyParams(command.Parameters);

                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@YearId", yearId));
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            AddCropEconomicItem(filter, cropIds, dataReader, unitConversion);
                        }
                    }
                }

                // Aggregation, and the economic loading it may trigger, runs only when at least
                // one row was read.
                if (cropIds.Any())
                {
                    br.Value = ComputeCropEconomicItemDatas(br, cropIds, session, hasEconomicModule);
                }
                if (br.IsSuccess)
                    session.Complete();
            }
            return br;
        }

        /// <summary>
        /// Loads the surface unit configured for the Area plot kind, merges that load's result into
        /// br, then asks UnitHelperService for the conversion value of that unit on the same
        /// connection.
        /// </summary>
        private static decimal GetPlotUnitConversionValue(BusinessResult br, Progiciel.Data.Connect connect)
        {
            BusinessResult brSub = null;
            var result = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Area, connect,
                out brSub);
            br.Merge(brSub);
            return UnitHelperService.GetConvertionValue(result.Id, connect, br);
        }

        /// <summary>
        /// Turns one row into a CropEconomicItemEntity and appends it to the list for its crop id,
        /// creating the list the first time the crop is met. The entity keeps the plot id, support
        /// id, plot kind and unit conversion beside the displayed item, so later aggregation can
        /// count each plot once, find undersown supports and pick a unit.
        /// </summary>
        private static void AddCropEconomicItem(PlotFilter filter, Dictionary<Guid, List<CropEconomicItemEntity>> cropIds, DataAccessReaderResult dataReader, decimal plotUnitConversion)
        {
            CropEconomicItemEntity item = new CropEconomicItemEntity();
            item.CropEconomicItem = new CropEconomicItem();
            // A null colour, for instance when the plot has no crop or its crop has no brush,
            // falls back to _noCropColor.
            item.CropEconomicItem.CropColor = dataReader.GetValue<int>("CropColor", _noCropColor);
            // A plot with no crop reads as Guid.Empty, so all such plots share one bucket and end
            // up on one synthesis line.
            item.CropEconomicItem.CropId = dataReader.GetValue<Guid>("CropId", Guid.Empty);
            item.CropEconomicItem.CropName = dataReader.GetStringValue("CropName");
            // The kind id is formatted with the invariant culture and parsed back into PVPlotKinds
            // through EnumHelperPV.
            item.PVPlotKind = EnumHelperPV.EnumValueOf<PVPlotKinds>(dataReader.GetValue<int>("PVPlotKindId").ToString(CultureInfo.InvariantCulture));
            // Example: a MainSurface of 25000 with a conversion of 10000 is stored as 2.5. Each
            // column is read only when the query selected it.
            if (filter.PlotFilterSettings.IsMainPlotVisible == 1)
                item.CropEconomicItem.CurrentHarvestYearMainSurface = dataReader.GetValue<decimal>("MainSurface") / plotUnitConversion;
            if (filter.PlotFilterSettings.IsSecondaryPlotVisible == 1)
                item.CropEconomicItem.CurrentHarvestYearSecondarySurface = dataReader.GetValue<decimal>("SecondarySurface") / plotUnitConversion;

            // The lock flag is read as a short, with null meaning unlocked. An unlocked plot keeps
            // its surface, so in ComputeCropEconomicItemDatas it lowers the crop's average yield
            // instead of being left out of it.
            if (Convert.ToBoolean(dataReader.GetValue<short>("IsRealizedYieldLocked", 0)))
            {
                // 180612117 :  we use real yield only if the value is locked
                //              otherwise we use 0
                item.CropEconomicItem.CurrentHarvestYearRealizedYield = dataReader.GetValue<decimal>("RealizedYield", decimal.Zero);
            }
            else
            {
                item.CropEconomicItem.CurrentHarvestYearRealizedYield = decimal.Zero;
            }

            item.CropEconomicItem.HarvestUnitId = dataReader.GetValue<Guid>("RealizedYieldUnitId", Guid.Empty);
            item.CropEconomicItem.HarvestUnitSymbol = dataReader.GetStringValue("HarvestUnitSymbol");
            // The localised HarvestUnitSymbol is preferred; when it is null or empty the raw unit
            // symbol is used instead.
            if (string.IsNullOrEmpty(item.CropEconomicItem.HarvestUnitSymbol))
                item.CropEconomicItem.HarvestUnitSymbol = SqlQueryService.GetStringFromDataReader(dataReader, "UnitSymbol");

            // A missing conversion reads as 0, which ranks this row last when
            // ComputeCropEconomicItemDatas picks the unit with the highest conversion.
            item.UnitConversion = dataReader.GetValue<decimal>("UnitConversion", decimal.Zero);
            item.PlotId = dataReader.GetValue<Guid>("PlotId");
            item.SupportId = dataReader.GetValue<Guid>("SupportId");

            if (cropIds.ContainsKey(item.CropEconomicItem.CropId))
            {
                cropIds[item.CropEconomicItem.CropId].Add(item);
            }
            else
            {
                cropIds.Add(item.CropEconomicItem.CropId, new List<CropEconomicItemEntity>() { item });
            }
        }

        /// <summary>
        /// Merges each crop bucket into one CropEconomicItem. With hasEconomic it first gathers the
        /// supports of all rows plus those of undersown plots attached to main plots, and computes
        /// economic values for all of them in one call. Then, per crop, it sums surfaces once per
        /// plot, derives a surface-weighted yield, adds ten economic totals per support and takes
        /// the unit of the row with the highest conversion. The first row's item is reused and
        /// overwritten as the crop total. previousSupportIds and brE link the two phases and stay
        /// null when hasEconomic is false.
        /// </summary>
        private static CropEconomicItemCollection ComputeCropEconomicItemDatas(BusinessResult br, Dictionary<Guid, List<CropEconomicItemEntity>> cropIds
            , DataAccessSession<SqlDataExceptionHandlerPlot> session, bool hasEconomic)
        {
            BusinessResult<EconomicItemValues> brE = null;
            Dictionary<Guid, List<Guid>> previousSupportIds = null;
            if (hasEconomic)
            {
                // Only Main plots are looked up for undersown plots; secondary plots keep just
                // their own support.
                var mainPlotIds = new HashSet<Guid>(cropIds.Values.SelectMany(item => item).Where(item => item.PVPlotKind == PVPlotKinds.Main).Select(item => item.PlotId));
                previousSupportIds = LoadPreviousUndersownPlot(mainPlotIds, session);
                // A HashSet keeps each support once, even when it appears on several rows or under
                // several main plots, before the single economic computation.
                var supportIds = new HashSet<Guid>();
                foreach (var item in cropIds)
                {
                    supportIds.UnionWith(item.Value.Select(item => item.SupportId));
                }
                foreach (var item in previousSupportIds)
                {
                    supportIds.UnionWith(item.Value);
                }

                // Economic parameters come from the third-level user settings; the values for all
                // supports are merged into br and read per support in the loop below.
                brE = VelreTo.ComputeEconomicValues(
                    GetEconomicParams(br, session.Connection),
                    new List<Guid>(supportIds), session.Connection);
                br.Merge(brE);
            }

            // new list contient toutes les infos de la synthese organisé merge les lignes qui avais le même crop principal
            CropEconomicItemCollection newList = new CropEconomicItemCollection();
            foreach (var item in cropIds.Values)
            {
                // The first row's item becomes the crop total: its surfaces and yield are
                // overwritten below, so quantityReturned must be computed first, while that row
                // still holds its own values.
                CropEconomicItem itemCrop = item.First().CropEconomicItem;

                // calcul du rèdement
                decimal quantityReturned = item
                    .GroupBy(item => item.PlotId)
                    .Select(item => item.First())
                    .Select(item => (item.CropEconomicItem.CurrentHarvestYearMainSurface + item.CropEconomicItem.CurrentHarvestYearSecondarySurface) * item.CropEconomicItem.CurrentHarvestYearRealizedYield)
                    .Sum();

                // Grouping by PlotId counts a plot once even when the query returned it on several
                // rows; with the example above this gives 5.
                itemCrop.CurrentHarvestYearMainSurface = item
                    .GroupBy(item => item.PlotId)
                    .Select(item => item.First())
                    .Select(item => item.CropEconomicItem.CurrentHarvestYearMainSurface)
                    .Sum();
                itemCrop.CurrentHarvestYearSecondarySurface = item
                    .GroupBy(item => item.PlotId)
                    .Select(item => item.First())
                    .Select(item => item.CropEconomicItem.CurrentHarvestYearSecondarySurface)
                    .Sum();

                // Quantity here is the total surface, main plus secondary, and is the divisor of
                // the weighted yield.
                itemCrop.CurrentHarvestYearQuantity = itemCrop.CurrentHarvestYearMainSurface + itemCrop.CurrentHarvestYearSecondarySurface;

                if (hasEconomic)
                {
                    // Every row of the crop adds the economic totals of its own support and, for a
                    // main plot, of its undersown plots' supports; each call asks GetEconomicItem
                    // for one calculated kind of one support.
                    foreach (var itemSynthese in item)
                    {
                        var supportIds = new HashSet<Guid>() { itemSynthese.SupportId };
                        if (previousSupportIds.ContainsKey(itemSynthese.PlotId))
                        {
                            supportIds.UnionWith(previousSupportIds[itemSynthese.PlotId]);
                        }

                        foreach (var supportId in supportIds)
                        {
                            itemCrop.CurrentHarvestYearEconomicItemEquipment += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalEquipment, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemFarmLabor += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalFarmLabor, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemFertilizer += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalFertilizer, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemFuelLubricant += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalFuelLubricant, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemMargin += brE.Value.GetEconomicItem(CalculatedEconomicKind.SupportMargin, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemOperation += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalOperation, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemOtherCost += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalOtherCost, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemOtherSupply += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalOtherSupply, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemPhyto += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalPhyto, supportId, true).Value;
                            itemCrop.CurrentHarvestYearEconomicItemSeedPlant += brE.Value.GetEconomicItem(CalculatedEconomicKind.TotalSeedPlant, supportId, true).Value;
                        }
                    }
                }

                // OrderByDescending is stable, so among rows sharing the highest conversion the
                // earliest one read supplies the unit id and symbol. Example: rows with
                // conversions 1, 1000 and 1000 give the unit of the second row.
                CropEconomicItemEntity itemWithHigherConversion = item.OrderByDescending(item => item.UnitConversion).First();
                itemCrop.HarvestUnitId = itemWithHigherConversion.CropEconomicItem.HarvestUnitId;

                //if affin d'eviter erreur de division par 0 si il n'y a pas de surface
                if (itemCrop.CurrentHarvestYearQuantity != decimal.Zero)
                {
                    // Surface-weighted yield: 16 / 5 = 3.2 in the example above. When the total
                    // surface is zero the first row's own yield stays in place.
                    itemCrop.CurrentHarvestYearRealizedYield = quantityReturned / itemCrop.CurrentHarvestYearQuantity;
                }
                itemCrop.HarvestUnitSymbol = itemWithHigherConversion.CropEconomicItem.HarvestUnitSymbol;

                newList.Add(itemCrop);
            }

            return newList;
        }

        #region methodes utilisées pour le calcul de la synthèse

        /// <summary>
        /// Méthode permettant de récupérer les paramètres nécessaire au calcul des données economique pour les supports
        /// </summary>
        /// <param name="br">Résultat de l'opération utilisé pour merger les résultat de la récupération des paramètres</param>
        /// <param name="connect">Objet permettant la connexion aux base de données</param>
        /// <returns>Retourne les paramètres economiques</returns>
        private static EconomicParams GetEconomicParams(BusinessResult br, ConnectBase connect)
        {
            BusinessResult brS;
            // The settings are loaded at the third level on the given connection cast to Connect,
            // and the load result is merged so its failures reach the caller's br.
            var economicUserSettings = (EconomicUserSettings)((SettingsBaseDalService)new EconomicUserSettingsDalService()).LoadSettings(PVContextLevel.Third, (Progiciel.Data.Connect)connect, out brS);
            br.Merge(brS);

            return new EconomicParams(economicUserSettings);
        }
        #endregion methodes utilisées pour le calcul de la synthèse

        /// <summary>
        /// One row of the crop economic query: the displayed item plus what is needed to merge
        /// rows, namely the plot, its kind, its support and the yield unit conversion. It is used
        /// only inside this class.
        /// </summary>
        class CropEconomicItemEntity
        {
            public CropEconomicItem CropEconomicItem { get; set; }
            public decimal UnitConversion { get; set; }
            public Guid PlotId { get; set; }
            public PVPlotKinds PVPlotKind { get; set; }
            public Guid SupportId { get; set; }
        }

        #region GetCropTFIs

        /// <summary>
        /// Builds the TFI query. The recursive CTE_Assolement starts from main and secondary plots
        /// of the filtered crops, harvest year and farms with Coef 1, then repeatedly adds
        /// undersown plots whose main plot is already in the CTE, giving them the main plot's crop
        /// and Coef 0. The final select returns one line per crop and support: herbicide and
        /// non-herbicide TFI sums from realized actions, the plot surface divided by 10000 and the
        /// lowest computed state. Left joins keep supports with no realized action, with null sums
        /// and state.
        /// </summary>
        private static string ComputeQuery(PlotFilter filter)
        {
            StringBuilder query = new StringBuilder();

            query.Append(@"WITH CTE_Assolement(DomainId, id, CropId, CropName, SupportId, Surface, Coef)
	                                AS (
		                                SELECT P.DomainId, P.id, p.cropid, h.name AS CropName, P.SupportId, P.Surface, 1 AS Coef
						                        FROM pv.plot P 
						                        INNER JOIN PV.Harvest H ON h.id = P.cropid AND P.domainid = h.DomainId ");

            // The variety and PAC joins use the aliases V and PP, which the conditions added by
            // CompleteQueryWhere refer to.
            query.Append(CompleteQueryJoin(filter));

            query.Append(@" WHERE P.domainid = @DomainId
					                    AND P.PVPlotKindId IN (SELECT id FROM @PVPlotKindIds) 
					                    AND P.cropid IN (SELECT id FROM @CropIds)					
					                    AND P.HarvestYearId = @HarvestYear
					                    AND P.FarmId IN (select Id from @FarmIds)");

            // Plot kinds are already fixed to main and secondary by @PVPlotKindIds, so no kind
            // filter is added; the variety condition is turned on because the V join is present.
            query.Append(CompleteQueryWhere(filter, false, true, false));

            query.Append(@"
		                        UNION ALL
		                            SELECT cipan.domainId, cipan.id, CTE_Assolement.CropId, CTE_Assolement.CropName, cipan.SupportId, cipan.Surface, 0
				                        FROM pv.plot cipan
			                                INNER JOIN CTE_Assolement on CTE_Assolement.id = cipan.mainplotid AND CTE_Assolement.id <> cipan.id AND cipan.domainid=CTE_Assolement.domainId
			                                WHERE 
                                            cipan.domainid = @DomainId AND
                                            cipan.PVPlotKindId = @PVPlotKindId
                                    )
									
                                    SELECT 
                                        C.CropId
	                                    , C.CropName
                                        , C.SupportId 
                                        , AVG(C.Coef) AS Coef
	                                    , SUM(CASE WHEN ASSI.SegmentCode = @SegmentCodeS3 THEN ASSI.ComputedValue ELSE 0 END) AS IFTHerbicide
                                        , SUM(CASE WHEN (ASSI.SegmentCode <> @SegmentCodeS3) THEN ASSI.ComputedValue ELSE 0 END) AS IFTNoHerbicide 
                                        , AVG(C.Surface/10000) AS Surface   
                                        , Min(ASSI.TfiComputedStateId) as State                                     
	                                FROM CTE_Assolement C
		                            LEFT OUTER JOIN PV.ActionSupport ASupport on ASupport.SupportId = c.SupportId AND ASupport.DomainId = c.DomainId
		                            LEFT OUTER JOIN PV.Action A on A.Id = ASupport.ActionId AND A.DomainId = ASupport.DomainId AND A.ActionStatusId IN(Select Id from @RealizedActionStatusId)
		                            LEFT OUTER JOIN PV.ActionSupportSupplyTfi ASSI ON ASSI.ActionId = A.Id AND ASSI.DomainId = A.DomainId 
                                        AND ASSI.SupportId = ASupport.SupportId

									GROUP BY C.CropId, C.CropName, C.SupportId;");

            return query.ToString();
        }

        /// <summary>
        /// Sums TFI doses and areas per crop for the filtered plots. Each query line gives a
        /// support's area, and its doses are that area times the TFI sums. Lines from undersown
        /// plots (Coef 0) add their doses but have their area zeroed, so the crop area counts only
        /// main and secondary plots. Example: a main plot of 5 with herbicide TFI 1.2 gives dose 6
        /// and area 5; its undersown plot of 2 with TFI 0.5 adds dose 1 and area 0, so the crop
        /// shows area 5 and dose 7.
        /// </summary>
        public static BusinessResult<CropTFICollection> LoadCropTFIs(PlotFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            // CropIds must be set because the query text always reads @CropIds.
            ParameterHelper.CheckNullParameter(filter.CropIds, nameof(filter.CropIds));

            BusinessResult<CropTFICollection> br = new BusinessResult<CropTFICollection>();
            Dictionary<Guid, CropTFI> tmpResult = new Dictionary<Guid, CropTFI>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var command = session.CreateSqlCommand(ComputeQuery(filter)))
                {
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    // Only actions with the Realized status contribute TFI values.
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@RealizedActionStatusId", new List<int>() { (int)ActionStatuses.Realized }));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.DefaultFilterSettings.FarmIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYear", filter.DefaultFilterSettings.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", filter.CropIds));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PVPlotKinds.Undersown));
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new List<int>() { (int)PVPlotKinds.Main, (int)PVPlotKinds.Secondary }));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@SegmentCodeS3", "S3", false));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@TfiComputedStateId", (int)TfiComputedState.Complete));

                    // Adds the parameters for the optional joins and conditions, under the same
                    // tests used when writing them, so each placeholder in the text gets a value.
                    CompleteQueryParameter(filter, command);

                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            CropTFI cropTFI = new CropTFI();
                            cropTFI.CropId = SqlQueryService.GetGuidFromDataReader(dataReader, "CropId");
                            cropTFI.CropName = SqlQueryService.GetStringFromDataReader(dataReader, "CropName");
                            cropTFI.Area = SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "Surface", decimal.Zero);

                            // A state of -1 counts as complete; any other value counts as complete
                            // only when it equals TfiComputedState.Complete.
                            int state = SqlQueryService.GetInt32FromDataReader(dataReader, "State");
                            if (state == -1)
                                cropTFI.IsComplete = true;
                            else
                                cropTFI.IsComplete = state == (int)TfiComputedState.Complete;

                            cropTFI.DoseIFTHerbicide = cropTFI.Area * SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "IFTHerbicide", decimal.Zero);
                            cropTFI.DoseIFTNoHerbicide = cropTFI.Area * SqlQueryService.GetDecimalFromDataReaderOrDefault(dataReader, "IFTNoHerbicide", decimal.Zero);

                            // Coef is 0 only for undersown lines; their area is cleared after
                            // their doses were computed from it.
                            if (SqlQueryService.GetInt32FromDataReader(dataReader, "Coef") == 0)
                                cropTFI.Area = decimal.Zero;

                            // Lines of the same crop are merged: areas and doses add up, and the
                            // crop stays complete only if every one of its lines was complete.
                            if (tmpResult.ContainsKey(cropTFI.CropId))
                            {
                                tmpResult[cropTFI.CropId].Area += cropTFI.Area;
                                tmpResult[cropTFI.CropId].DoseIFTHerbicide += cropTFI.DoseIFTHerbicide;
                                tmpResult[cropTFI.CropId].DoseIFTNoHerbicide += cropTFI.DoseIFTNoHerbicide;
                                tmpResult[cropTFI.CropId].IsComplete &= cropTFI.IsComplete;
                            }
                            else
                            {
                                tmpResult.Add(cropTFI.CropId, cropTFI);
                            }
                        }
                    }

                    br.Value = new CropTFICollection(tmpResult.Select(item => item.Value));
                }
                session.Complete();
            }

            return br;
        }

        /// <summary>
        /// Returns the optional joins for the variety and PAC filters, each only when its list is
        /// non-empty; an empty string leaves the FROM clause unchanged.
        /// </summary>
        private static string CompleteQueryJoin(PlotFilter filter)
        {
            string query = String.Empty;

            if (filter.VarietyIds != null && filter.VarietyIds.Count > 0)
                query += " inner join PV.Variety V on V.VarietyId = P.VarietyId and V.DomainId = P.DomainId";
            if (filter.PACCropIds != null && filter.PACCropIds.Count > 0)
                query += " inner join PV.PlotPac PP ON PP.PlotPacId = P.Id AND PP.DomainId = P.DomainId";

            return query;
        }
        /// <summary>
        /// Returns extra AND conditions on alias p built from the filter's optional lists, area
        /// bounds, vegetative-cycle date and, when filterOnPVPlotKind is set, plot kinds.
        /// filterOnVarietyIds must be false when the V join is absent, since that condition reads
        /// v.varietyId. A negative area bound disables that bound, so Min -1 with Max 20 yields
        /// only the upper test. Each condition here has a matching parameter in
        /// CompleteQueryParameter.
        /// </summary>
        private static string CompleteQueryWhere(PlotFilter filter, bool filterOnPVPlotKind, bool filterOnVarietyIds, bool needUndersownWithMainPlot)
        {
            string query = string.Empty;

            if (filterOnVarietyIds && filter.VarietyIds != null && filter.VarietyIds.Count > 0)
                query += " and v.varietyId in (select id from @VarietyIds)";
            if (filter.PACCropIds != null && filter.PACCropIds.Count > 0)
                query += " and pp.PACCropId in (select id from @PACCropIds)";
            if (filter.CityIds != null && filter.CityIds.Count > 0)
                query += " and p.CityId in (select id from @CityIds)";
            if (filter.IsletIds != null && filter.IsletIds.Count > 0)
                query += " and p.IsletId in (select id from @IsletIds)";
            if (filter.Area != null && filter.Area.Max >= decimal.Zero)
                query += " and p.Surface <= @SurfaceMax";
            if (filter.Area != null && filter.Area.Min >= decimal.Zero)
                query += " and p.Surface >= @SurfaceMin";
            if (filter.OADFertilizingIds != null && filter.OADFertilizingIds.Count > 0)
                query += " and p.OADFertilizingId in (select id from @OADFertilizingIds)";

            if (filter.PlotFilterSettings != null)
            {
                //180627430 : on teste la date d'aujourd'hui ou la date choisi pour le cycle végetatif
                //il faut tester ses null car la valeur vient d'un filtre et peux correspondre à aucune date sélectionné
                if (filter.PlotFilterSettings.DateToday == 1 || (filter.PlotFilterSettings.FilterDate != null && filter.PlotFilterSettings.FilterDate != null))
                {
                    //180627086 : test sur la date de semi (date du jour) et sur la date de recolte
                    query += @" AND(p.SowingDate IS NOT NULL AND p.SowingDate <= @Date
                                OR(p.SowingDate IS NULL AND p.EstimatedSowingDate IS NOT NULL AND p.EstimatedSowingDate <= @Date))
                           AND(p.HarvestingDate IS NOT NULL AND p.HarvestingDate >= @Date
                                OR(p.HarvestingDate IS NULL AND p.EstimatedHarvestDate IS NOT NULL AND p.EstimatedHarvestDate >= @Date)
                                OR(p.DestructionDate IS NOT NULL AND p.DestructionDate >= @Date)
                                OR(p.DestructionDate IS NULL AND p.EstimatedDestructionDate IS NOT NULL AND p.EstimatedDestructionDate >= @Date))";
                }
            }
            if (filterOnPVPlotKind)
                query = CompleteQueryWhereFilterOnPVPlotKind(filter, needUndersownWithMainPlot, query);

            return query;
        }

        /// <summary>
        /// Appends plot kind conditions from the visibility flags. Both hidden excludes the main,
        /// secondary, undersown, next-undersown and abandoned-trace kinds, leaving only other
        /// kinds. Main visible gives a parenthesised OR of main, plus undersown when
        /// needUndersownWithMainPlot and secondary when visible. Only secondary visible gives a
        /// single secondary test. Kind ids are written as integer literals. Example: main visible,
        /// secondary hidden and undersown needed give " and (p.PVPlotKindId = main or
        /// p.PVPlotKindId = undersown)". With no PlotFilterSettings the query comes back unchanged.
        /// </summary>
        private static string CompleteQueryWhereFilterOnPVPlotKind(PlotFilter filter, bool needUndersownWithMainPlot, string query)
        {
            if (filter.PlotFilterSettings != null)
            {
                if (filter.PlotFilterSettings.IsMainPlotVisible == 0 && filter.PlotFilterSettings.IsSecondaryPlotVisible == 0)
                {
                    query += $" and (p.PVPlotKindId <> {((int)PVPlotKinds.Main).ToString()} AND p.PVPlotKindId <> {((int)PVPlotKinds.Secondary).ToString()} AND p.PVPlotKindId <> {((int)PVPlotKinds.Undersown).ToString()} AND p.PVPlotKindId <> {((int)PVPlotKinds.NextUndersown).ToString()} AND p.PVPlotKindId <> {((int)PVPlotKinds.AbandonedTrace).ToString()})";
                }
                else
                {
                    if (filter.PlotFilterSettings.IsMainPlotVisible == 1)
                    {
                        query += $" and (p.PVPlotKindId = {((int)PVPlotKinds.Main).ToString()}";
                        if (needUndersownWithMainPlot == true)
                            query += $@" or p.PVPlotKindId = {((int)PVPlotKinds.Undersown).ToString()}";
                        if (filter.PlotFilterSettings.IsSecondaryPlotVisible == 1)
                        {
                            query += $@" or p.PVPlotKindId = {((int)PVPlotKinds.Secondary).ToString()})";
                        }
                        else
                        {
                            query += $@")";
                        }
                    }
                    else if (filter.PlotFilterSettings.IsSecondaryPlotVisible == 1)
                    {
                        query += $@" and p.PVPlotKindId = {((int)PVPlotKinds.Secondary).ToString()}";
                    }
                }
            }

            return query;
        }

        /// <summary>
        /// Adds the parameters for the optional conditions under the same tests as
        /// CompleteQueryJoin and CompleteQueryWhere. City ids are held as strings and parsed with
        /// Guid.Parse, which throws on a malformed value. The date parameter is the current local
        /// time when DateToday is 1, otherwise FilterDate.
        /// </summary>
        private static void CompleteQueryParameter(PlotFilter filter, DataAccessCommand command)
        {
            if (filter.VarietyIds != null && filter.VarietyIds.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", filter.VarietyIds));
            if (filter.PACCropIds != null && filter.PACCropIds.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PACCropIds", filter.PACCropIds));
            if (filter.CityIds != null && filter.CityIds.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CityIds", filter.CityIds.Select(item => Guid.Parse(item)).ToList()));
            if (filter.IsletIds != null && filter.IsletIds.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IsletIds", filter.IsletIds));
            if (filter.Area != null && filter.Area.Max >= decimal.Zero)
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SurfaceMax", filter.Area.Max));
            if (filter.Area != null && filter.Area.Min >= decimal.Zero)
                command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SurfaceMin", filter.Area.Min));
            if (filter.OADFertilizingIds != null && filter.OADFertilizingIds.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OADFertilizingIds", filter.OADFertilizingIds));
            if (filter.PlotFilterSettings != null && (filter.PlotFilterSettings.DateToday == 1 || (filter.PlotFilterSettings.FilterDate != null && filter.PlotFilterSettings.FilterDate != null)))
            {
                DateTime dateUsed;
                if (filter.PlotFilterSettings.DateToday == 1)
                    dateUsed = DateTime.Now;
                else
                    dateUsed = filter.PlotFilterSettings.FilterDate.Value;
                command.Parameters.Add(SqlQueryService.CreateDateParameter("@Date", dateUsed));
            }
        }
        #endregion for TFI
        #region for YieldEvolution

        /// <summary>
        /// Returns, per crop, the yearly realized yield for the filter's harvest year and up to six
        /// earlier ones. Per crop, year and unit group, a table variable holds the surface-weighted
        /// yield and ranks the groups by unit conversion; the final select averages the groups of
        /// each crop and year and labels them with the top-ranked unit. Rows come ordered by crop
        /// and year and are cut into one CropYieldEvolution per crop. If the harvest year is not
        /// found, the empty collection is returned.
        /// </summary>
        public static BusinessResult<CropYieldEvolutionCollection> LoadCropYieldEvolutions(PlotFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            ParameterHelper.CheckNullParameter(filter.CropIds, "filter.CropIds");

            var result = new BusinessResult<CropYieldEvolutionCollection>();
            result.Value = new CropYieldEvolutionCollection();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                var harvestYearIds = GetSevenLastHarvestYearId(session, filter.DefaultFilterSettings.HarvestYearId);

                // A null list means the harvest year row was not found; the session is then
                // disposed without being marked complete.
                if (harvestYearIds == null)
                    return result;

                var cropYields = new CropYieldCollection();
                var queryBuilder = new PlotQueryBuilder();
                queryBuilder.Fields.Set("PV.HarvestYear.YearId");
                PlotFilterHelper.SetFilterNoSync(queryBuilder, filter);
                queryBuilder.Build();
                // Example for one crop and year: plots of surface 2 with yield 8 and surface 3
                // with yield 6 in the same unit give (16 + 18) / 5 = 6.8. A plot with a null yield
                // adds nothing to the numerator, but its surface still counts in the divisor.
                var query = @"
                    DECLARE @Temp TABLE (
                        CropId uniqueidentifier,
                        YearId int,
                        RealizedYield decimal(18,7),
                        RealizedYieldUnitId uniqueidentifier,
                        RowNumberRealizedYieldUnitIdConversion int)

                    INSERT INTO @Temp
                    SELECT
                        PV.Plot.CropId,
                        PV.HarvestYear.YearId,
                        SUM(PV.Plot.RealizedYield * PV.Plot.Surface) / SUM(PV.Plot.Surface),
                        CASE WHEN PV.Plot.RealizedYieldUnitId IS NULL THEN PV.Plot.YieldUnitId ELSE PV.Plot.RealizedYieldUnitId END,
                        ROW_NUMBER() OVER(PARTITION BY PV.Plot.CropId, PV.HarvestYear.YearId ORDER BY PV.Unit.Conversion DESC)
                    ";
                // Unlike LoadCropEconomicItems, the builder's own FROM clause is used here, with
                // PV.Unit added for the conversion ranking.
                query += queryBuilder.From;
                query += @"
                    LEFT JOIN PV.Unit ON PV.Plot.YieldUnitId = PV.Unit.Id
                    ";
                // The single harvest year test is rewritten to cover all ids from
                // GetSevenLastHarvestYearId; the literal must match the builder's text exactly for
                // the rewrite to apply.
                query += queryBuilder.Where.Replace("AND PV.Plot.HarvestYearId = @HarvestYearId", "AND PV.Plot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)");
                // The final select averages the unit groups of a crop and year without weighting
                // and reports the unit ranked first, the one with the highest conversion.
                query += @"
                    GROUP BY PV.Plot.CropId, PV.HarvestYear.YearId, PV.Plot.RealizedYieldUnitId, PV.Plot.YieldUnitId, PV.Unit.Conversion

                    SELECT
                        T.CropId,
                        T.YearId,
                        AVG(T.RealizedYield) AS RealizedYield,
                        U.RealizedYieldUnitId
                    FROM @Temp T
                    INNER JOIN
                    (
                        SELECT CropId, YearId, RealizedYieldUnitId
                        FROM @Temp
                        WHERE RowNumberRealizedYieldUnitIdConversion = 1
                    ) U ON U.CropId = T.CropId AND U.YearId = T.YearId
                    GROUP BY T.CropId, T.YearId, U.RealizedYieldUnitId
                    ORDER BY T.CropId, T.YearId
                    ;";

                using (var command = session.CreateSqlCommand(query))
                {
                    queryBuilder.CopyParams(command.Parameters);
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var item = new CropYield
                            {
                                CropId = dataReader.GetValue<Guid>("CropId"),
                                HarvestYearYearId = dataReader.GetValue<int>("YearId"),
                                RealizedYieldUnitId = dataReader.GetValue<Guid>("RealizedYieldUnitId"),
                            };

                            var value = dataReader.GetNullableValue<decimal>("RealizedYield");
                            // A null average becomes NaN, so the year stays in the series without
                            // a value.
                            item.RealizedYield = value.HasValue ? (double)value.Value : double.NaN;

                            cropYields.Add(item);
                        }
                    }
                }

                // Grouping relies on the ORDER BY on crop id: a new evolution starts whenever a
                // row's crop id differs from the previous row's.
                if (result.IsSuccess)
                {
                    session.Complete();

                    var currentCropId = Guid.Empty;
                    CropYieldEvolution currentCropYieldEvolution = new CropYieldEvolution();

                    foreach (var item in cropYields)
                    {
                        if (Guid.Equals(currentCropId, item.CropId) == false)
                        {
                            currentCropId = item.CropId;
                            currentCropYieldEvolution = new CropYieldEvolution();
                            currentCropYieldEvolution.CropYields = new CropYieldCollection();
                            result.Value.Add(currentCropYieldEvolution);
                        }

                        currentCropYieldEvolution.CropYields.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the id of the given harvest year followed by those of the harvest years whose
        /// YearId is 1 to 6 lower in the same domain, nearest first. Missing years are skipped, so
        /// with YearId N and no row for N-3 the list holds six ids. Returns null when the given id
        /// is not found in the current domain.
        /// </summary>
        private static List<Guid> GetSevenLastHarvestYearId(DataAccessSession<SqlDataExceptionHandler<object>> session, Guid harvestYearId)
        {
            ParameterHelper.CheckNullParameter(session, nameof(session));
            ParameterHelper.CheckNullParameter(harvestYearId, nameof(harvestYearId));

            List<Guid> result = null;
            string query = $@"
                SELECT
                    H.Id AS HIDM0,
                    HMinus1.Id AS HIDM1,
                    HMinus2.Id AS HIDM2,
                    HMinus3.Id AS HIDM3,
                    HMinus4.Id AS HIDM4,
                    HMinus5.Id AS HIDM5,
                    HMinus6.Id AS HIDM6
                FROM
                    PV.HarvestYear H
                    LEFT OUTER JOIN PV.HarvestYear HMinus1 ON HMinus1.YearId = (H.YearId - 1) AND HMinus1.DomainId = H.DomainId
                    LEFT OUTER JOIN PV.HarvestYear HMinus2 ON HMinus2.YearId = (H.YearId - 2) AND HMinus2.DomainId = H.DomainId
                    LEFT OUTER JOIN PV.HarvestYear HMinus3 ON HMinus3.YearId = (H.YearId - 3) AND HMinus3.DomainId = H.DomainId
                    LEFT OUTER JOIN PV.HarvestYear HMinus4 ON HMinus4.YearId = (H.YearId - 4) AND HMinus4.DomainId = H.DomainId
                    LEFT OUTER JOIN PV.HarvestYear HMinus5 ON HMinus5.YearId = (H.YearId - 5) AND HMinus5.DomainId = H.DomainId
                    LEFT OUTER JOIN PV.HarvestYear HMinus6 ON HMinus6.YearId = (H.YearId - 6) AND HMinus6.DomainId = H.DomainId
                WHERE
                    H.DomainId = @DomainId AND
                    H.Id = @HarvestYearId;";

            using (var command = session.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                using (var dataReader = command.ExecuteReader())
                {
                    if (dataReader.Read())
                    {
                        result = new List<Guid>(7);

                        for (int i = 0; i < 7; i++)
                        {
                            var value = dataReader.GetNullableValue<Guid>("HIDM" + i.ToString(CultureInfo.InvariantCulture));
                            if (value.HasValue)
                            {
                                result.Add(value.Value);
                            }
                        }
                    }
                }
            }

            return result;
        }

        #endregion for YearEvolution

        #region for Synthesis Settings

        /// <summary>Charge les paramètres de synthèse parcellaires</summary>
        /// <param name="level">Le contexte niveau du calcul (tiers, ferme ou long)</param>
        /// <param name="thirdId">Identifiant du tier de connexion dans le cas d'un niveau client</param>
        /// <param name="connect">La connexion à la base de données</param>
        /// <param name="businessResult">Le résultat de l'opération</param>
        public static PlotSynthesisSettings LoadPlotSynthesisSettings(PVContextLevel level, Guid thirdId, ConnectBase connect, BusinessResult businessResult)
        {
            PlotSynthesisSettings result = new PlotSynthesisSettings();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string query = @"
                    SELECT TOP 1 Id, AmountKindId, ChartKindId, OperationGroupingKindId, OperationDisplayedDataKindId
                    FROM PV.PlotSynthesisSettings
                    WHERE (DomainId = @DomainId OR DomainId = @LanlavikDomainId)";

                // At third level with a real third id, both default rows (ThirdId null) and that
                // third's rows qualify; SQL Server sorts nulls first in ascending order, so ORDER
                // BY ThirdId DESC puts the third's own row ahead and TOP 1 picks it. Otherwise
                // only default rows qualify and TOP 1 has no ordering. Rows of the current domain
                // and of the Lanlavik domain are both read.
                if (level == PVContextLevel.Third && GuidHelper.IsNullOrEmpty(thirdId) == false)
                    query += " AND ( PV.PlotSynthesisSettings.ThirdId IS NULL OR PV.PlotSynthesisSettings.ThirdId = @ThirdId ) ORDER BY ThirdId DESC;";
                else
                    query += " AND PV.PlotSynthesisSettings.ThirdId IS NULL;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // @ThirdId is always supplied, even when the text does not use it.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));

                    using (var reader = command.ExecuteReader())
                    {
                        // When no row exists, the newly constructed settings are returned
                        // unchanged. Null columns fall back to Undefined, OperationKind and Time.
                        if (reader.Read())
                        {
                            result.Id = reader.GetValue<Guid>("Id");
                            result.AmountKind = (AmountKind)reader.GetValue<int>("AmountKindId", (int)AmountKind.Undefined);
                            result.ChartKind = (ChartKind)reader.GetValue<int>("ChartKindId", (int)ChartKind.Undefined);
                            result.OperationGroupingKind = (OperationGroupingKind)reader.GetValue<int>("OperationGroupingKindId", (int)OperationGroupingKind.OperationKind);
                            result.OperationDisplayedDataKind = (OperationDisplayedDataKind)reader.GetValue<int>("OperationDisplayedDataKindId", (int)OperationDisplayedDataKind.Time);
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }

                return result;
            }
        }

        /// <summary>Met à jour les paramètres de synthèse parcellaires</summary>
        /// <param name="plotSynthesisSettings">Donnée à mettre à jour</param>
        internal static BusinessResult UpdatePlotSynthesisSettings(Guid thirdId, PlotSynthesisSettings plotSynthesisSettings)
        {
            ParameterHelper.CheckNullParameter(thirdId, nameof(thirdId));
            ParameterHelper.CheckNullParameter(plotSynthesisSettings, nameof(plotSynthesisSettings));

            BusinessResult br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                string query = @"
                    UPDATE PV.PlotSynthesisSettings
                    SET
                        AmountKindId = @AmountKindId,
                        ChartKindId = @ChartKindId,
                        OperationGroupingKindId = @OperationGroupingKindId,
                        OperationDisplayedDataKindId = @OperationDisplayedDataKindId
                    WHERE
                        DomainId = @DomainId AND
                        ThirdId = @ThirdId;";

                var affectedRowsCount = 0;
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", (int)plotSynthesisSettings.AmountKind));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ChartKindId", (int)plotSynthesisSettings.ChartKind));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationGroupingKindId", (int)plotSynthesisSettings.OperationGroupingKind));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationDisplayedDataKindId", (int)plotSynthesisSettings.OperationDisplayedDataKind));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));

                    using (var result = command.ExecuteNonQuery())
                    {
                        affectedRowsCount = result.CommandResult;
                    }
                }

                // The insert runs only when the update succeeded and matched no row.
                if (br.IsSuccess && affectedRowsCount == 0)
                {
                    query = @"
                        INSERT INTO PV.PlotSynthesisSettings (
                            Id,
                            DomainId,
                            ThirdId,
                            AmountKindId,
                            ChartKindId,
                            OperationGroupingKindId,
                            OperationDisplayedDataKindId)
                        VALUES (
                            @Id,
                            @DomainId,
                            @ThirdId,
                            @AmountKindId,
                            @ChartKindId,
                            @OperationGroupingKindId,
                            @OperationDisplayedDataKindId);";

                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", (int)plotSynthesisSettings.AmountKind));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ChartKindId", (int)plotSynthesisSettings.ChartKind));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationGroupingKindId", (int)plotSynthesisSettings.OperationGroupingKind));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("OperationDisplayedDataKindId", (int)plotSynthesisSettings.OperationDisplayedDataKind));

                        command.ExecuteNonQuery();
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        private const string DeletePlotSynthesisSettingsFromThirdIdsQuery = @"
DELETE PSS
FROM PV.PlotSynthesisSettings PSS
INNER JOIN @ThirdIds T ON PSS.ThirdId = T.Id
WHERE PSS.DomainId = @DomainId
AND PSS.DomainId = @DomainId;
";

        /// <summary>
        /// Supprime les paramètres de synthèse des plots des tiers ciblés en base de données
        /// </summary>
        /// <param name="thirdIds">Identifiant des tiers que l'on souhaite supprimer les paramètres des plots de synthèse</param>
        /// <param name="connect">Connexion à appliquer pour le requêtage</param>
        /// <returns>Indique le résultat de l'exécution de la requête</returns>
        public static BusinessResult DeletePlotSynthesisSettingsFromThirdIds(IEnumerable<Guid> thirdIds, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (var command = session.CreateSqlCommand(DeletePlotSynthesisSettingsFromThirdIdsQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        #endregion for Synthesis Settings

        #region for OperationItem

        /// <summary>
        /// Builds the operation synthesis tree for the filter's harvest year with two queries in
        /// one session. The first returns crop, variety, operation kind and sub-operation lines
        /// with costs and durations, shaped by GetOperationItemHarvestYearFromDataReader; the
        /// second returns surface and locked-yield quantity per crop and variety, written onto the
        /// matching variety nodes. Surfaces are divided by plotUnitConversion and quantities by the
        /// product of both conversions. If the economic settings fail to load, or the first query
        /// returns no row, br comes back without a value.
        /// </summary>
        public static BusinessResult<OperationItemHarvestYear> LoadOperationItemHarvestYear(PlotFilter filter, decimal yieldUnitConversion, decimal plotUnitConversion)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            ParameterHelper.CheckNullParameter(filter.DefaultFilterSettings.HarvestYearId, nameof(filter.DefaultFilterSettings.HarvestYearId));

            BusinessResult<OperationItemHarvestYear> br = new BusinessResult<OperationItemHarvestYear>();

            // The supply cost kind from the third-level economic settings picks which price the
            // supply cost step of the SQL uses.
            var economicUserSettings = (EconomicUserSettings)((SettingsBaseDalService)new EconomicUserSettingsDalService()).LoadSettings(PVContextLevel.Third, out var brHelper);
            var supplyCostKindId = economicUserSettings.SupplyCostKindId;
            br.Merge(brHelper);
            if (!br.IsSuccess) return br;

            string query = ComputeOperationItemHarvestYearQuery(filter);
            OperationItemHarvestYear result = null;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                // Première partie : les entêtes cultures/variétés et opérations de la synthèse
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCostKindId", supplyCostKindId));
                    // The SQL compares action statuses with this single realized value, so other
                    // actions keep their rows but contribute no duration, worked surface or cost.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@RealizedActionStatusId", (int)ActionStatuses.Realized));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.DefaultFilterSettings.FarmIds));

                    CompleteOperationItemHarvestYearQueryParameters(filter, command);

                    using (var dataReader = command.ExecuteReader())
                    {
                        result = GetOperationItemHarvestYearFromDataReader(dataReader, filter.DefaultFilterSettings.HarvestYearId);

                        // Returning here leaves the session unmarked and br.Value unset.
                        if (result == null)
                        {
                            return br;
                        }
                    }
                }

                // Deuxième partie : les surfaces et les quantités par culture / variété
                query = ComputeOperationItemHarvestYearSurfaceAndQuantityQuery(filter);

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.DefaultFilterSettings.FarmIds));

                    CompleteOperationItemHarvestYearQueryParameters(filter, command);

                    using (var dataReader = command.ExecuteReader())
                    {
                        var currentCropId = Guid.Empty;
                        var currentVarietyId = Guid.Empty;
                        decimal surface, quantity;

                        while (dataReader.Read())
                        {
                            // Null crop and variety ids read as Guid.Empty, matching how the first
                            // query's empty ids were stored in the tree.
                            currentCropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CropId") ?? Guid.Empty;
                            currentVarietyId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "VarietyId") ?? Guid.Empty;
                            // Example: a surface of 20000 with plotUnitConversion 10000 gives 2; a
                            // quantity of 160000 with yieldUnitConversion 8 gives 160000 / (8 ×
                            // 10000) = 2.
                            surface = SqlQueryService.GetDecimalFromDataReader(dataReader, "Surface") / plotUnitConversion;
                            quantity = SqlQueryService.GetDecimalFromDataReader(dataReader, "Quantity") / (yieldUnitConversion * plotUnitConversion);

                            // Only crop and variety pairs produced by the first query are updated;
                            // a pair found only here is ignored. This query files every plot, kind
                            // 4 included, under its own crop and variety, whereas the first one
                            // files kind 4 plots under their main plot's; it returns one row per
                            // pair, so the values are assigned rather than added.
                            var operationItemCrop = result.OperationItemCrops?.FirstOrDefault(oic => oic.CropId == currentCropId);
                            var operationItemVariety = operationItemCrop?.OperationItemVarieties?.FirstOrDefault(oiv => oiv.VarietyId == currentVarietyId);

                            if (operationItemVariety != null)
                            {
                                operationItemVariety.Surface = surface;
                                operationItemVariety.Quantity = quantity;
                            }
                        }

                    }
                }
                // This point is reached only when the first query returned rows.
                session.Complete();
            }

            br.Value = result;

            return br;
        }

        /// <summary>
        /// Turns the ordered rows of the first operation query into a tree of crops, varieties,
        /// operation kinds and sub-operations. It compares each row's crop, variety and operation
        /// name with the previous row's and opens a new node when one changes, so it depends on the
        /// query's ORDER BY keeping equal keys together. A row with no operation name only ensures
        /// its crop and variety nodes and resets the operation, so the next named operation opens a
        /// new kind. Returns null when the reader has no row; YearId comes from the first row.
        /// </summary>
        private static OperationItemHarvestYear GetOperationItemHarvestYearFromDataReader(DataAccessReaderResult dataReader, Guid harvestYearId)
        {
            OperationItemHarvestYear result = null;
            var currentCropId = Guid.Empty;
            var currentVarietyId = Guid.Empty;
            var currentOperationName = string.Empty;
            OperationItemVariety currentLine = null;
            var firstLine = true;
            while (dataReader.Read())
            {
                if (result == null)
                {
                    result = new OperationItemHarvestYear();
                    result.OperationItemCrops = new List<OperationItemCrop>();
                    result.HarvestYearId = harvestYearId;
                    result.YearId = SqlQueryService.GetInt32FromDataReader(dataReader, "YearId");
                }

                var currentCropId2 = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CropId") ?? Guid.Empty;
                var currentVarietyId2 = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "VarietyId") ?? Guid.Empty;
                if (firstLine || currentCropId != currentCropId2)
                {
                    // An empty crop id gets the _noCropColor colour and the localised no-crop
                    // name; an empty variety id below inherits its crop's colour and gets the
                    // no-variety name.
                    result.OperationItemCrops.Add(new OperationItemCrop()
                    {
                        OperationItemVarieties = new List<OperationItemVariety>(),
                        CropId = currentCropId2,
                        Color = GuidHelper.IsNullOrEmpty(currentCropId2) ? _noCropColor : SqlQueryService.GetInt32FromDataReader(dataReader, "CropColor"),
                        CropName = GuidHelper.IsNullOrEmpty(currentCropId2) ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.NoCrop") : SqlQueryService.GetStringFromDataReader(dataReader, "CropName")
                    });
                }

                // The crop node is found by id, so a row of a crop already seen attaches to that
                // crop's first node.
                var operationItemCrop = result.OperationItemCrops.FirstOrDefault(oic => oic.CropId == currentCropId2);

                if (firstLine || currentCropId != currentCropId2 || currentVarietyId != currentVarietyId2)
                {
                    operationItemCrop.OperationItemVarieties.Add(new OperationItemVariety()
                    {
                        OperationItemKinds = new List<OperationItemKind>(),
                        VarietyId = currentVarietyId2,
                        Color = GuidHelper.IsNullOrEmpty(currentVarietyId2) ? operationItemCrop.Color : SqlQueryService.GetInt32FromDataReader(dataReader, "VarietyColor"),
                        VarietyName = GuidHelper.IsNullOrEmpty(currentVarietyId2) ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.PlotSynthesisForm.NoVariety") : SqlQueryService.GetStringFromDataReader(dataReader, "VarietyName")
                    });
                }

                // currentLine is the variety node for this row, created just above when the crop
                // or variety changed.
                currentLine = operationItemCrop.OperationItemVarieties.FirstOrDefault(oiv => oiv.VarietyId == currentVarietyId2);

                var currentOperationName2 = SqlQueryService.GetStringFromDataReader(dataReader, "OperationName");

                if (!string.IsNullOrEmpty(currentOperationName2))
                {
                    if (firstLine || currentCropId != currentCropId2 || currentVarietyId != currentVarietyId2 || currentOperationName != currentOperationName2)
                    {
                        currentLine.OperationItemKinds.Add(new OperationItemKind()
                        {
                            OperationItemSubKinds = new List<OperationItemSubKind>(),
                            Color = SqlQueryService.GetInt32FromDataReader(dataReader, "OperationColor"),
                            OperationName = currentOperationName2,
                            OperationKindId = SqlQueryService.GetInt32FromDataReader(dataReader, "OperationKindId")
                        });
                    }

                    // The kind exists: it was added on this row or on an earlier row of the same
                    // variety with the same operation name.
                    var currentOperationItemKind = currentLine.OperationItemKinds.First(oik => oik.OperationName == currentOperationName2);

                    // Each row adds one sub-operation; its duration is divided by 60, so a
                    // prorated duration of 48 becomes 0.8.
                    currentOperationItemKind.OperationItemSubKinds.Add(new OperationItemSubKind()
                    {
                        SubOperationName = SqlQueryService.GetStringFromDataReader(dataReader, "SubOperationName"),
                        SubOperationId = SqlQueryService.GetGuidFromDataReader(dataReader, "SubOperationId"),
                        Cost = SqlQueryService.GetDecimalFromDataReader(dataReader, "Cost"),
                        Duration = SqlQueryService.GetDecimalFromDataReader(dataReader, "Duration") / (decimal)60.0
                    });

                    currentCropId = currentCropId2;
                    currentVarietyId = currentVarietyId2;
                    currentOperationName = currentOperationName2;
                    firstLine = false;
                }
                else
                {
                    currentCropId = currentCropId2;
                    currentVarietyId = currentVarietyId2;
                    currentOperationName = string.Empty;
                    firstLine = false;
                }
            }

            return result;
        }
        /// <summary>
        /// Adds every parameter the two operation queries may use: the shared filter parameters,
        /// crop and specification ids when set, and the abandoned-trace and next-undersown kind ids
        /// that both WHERE clauses exclude.
        /// </summary>
        private static void CompleteOperationItemHarvestYearQueryParameters(PlotFilter filter, DataAccessCommand command)
        {
            CompleteQueryParameter(filter, command);

            if (filter.CropIds != null && filter.CropIds.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", filter.CropIds));
            if (filter.SpecificationIds != null && filter.SpecificationIds.Count > 0)
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", filter.SpecificationIds));

            command.Parameters.Add(SqlQueryService.CreateIntParameter("@TracePlotKindId", (int)PVPlotKinds.AbandonedTrace));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@NextUndersownPlotKindId", (int)PVPlotKinds.NextUndersown));
        }

        /// <summary>
        /// Builds the batch for the operation tree. A temporary #Result gets one row per plot and
        /// action support, with kind 4 plots filed under their main plot's crop and variety, and
        /// with durations, worked surfaces and action id kept only for realized actions. Four
        /// updates then fill equipment, labour, operation and supply costs for realized rows. The
        /// final select sums prorated durations and costs per crop, variety, operation and year,
        /// adds names and colours, orders rows as GetOperationItemHarvestYearFromDataReader needs
        /// and drops the table.
        /// </summary>
        private static string ComputeOperationItemHarvestYearQuery(PlotFilter filter)
        {
            StringBuilder query = new StringBuilder();

            query.Append(@"
            CREATE TABLE #Result 
            (
	            CropId UNIQUEIDENTIFIER,
	            VarietyId UNIQUEIDENTIFIER,
	            YearId INT, 
	            ActionTotalDuration INT, 
	            ActionTotalWorkedSurface DECIMAL(18,7), 
	            ActionSupportWorkedSurface DECIMAL(18,7),
	            ActionId UNIQUEIDENTIFIER,
	            ActionStartingDate DATETIME2(2),
	            ActionEndingDate DATETIME2(2),
                ActionStatusId INT,
	            SupportId UNIQUEIDENTIFIER,
	            FarmId UNIQUEIDENTIFIER,
	            FarmGroupId UNIQUEIDENTIFIER,
	            OperationId UNIQUEIDENTIFIER,
	            EquipmentCost DECIMAL(18,7),
	            ThirdCost DECIMAL(18,7),
	            SupplyCost DECIMAL(18,7),
	            OperationCost DECIMAL(18,7)
            );
            CREATE NONCLUSTERED INDEX IX_ACTIONID_SUPPORTID ON #Result(ActionId, SupportId, ActionStatusId)

            INSERT INTO #Result

            SELECT	CASE WHEN P.PVPlotKindId = 4 THEN MainP.CropId ELSE P.CropId END 'CropId',
		            CASE WHEN P.PVPlotKindId = 4 THEN MainP.VarietyId ELSE P.VarietyId END	'VarietyId',
		            HY.YearId		'YearId',

            -- ****	Pour calcul des durées ****
		            CASE WHEN A.ActionStatusId = @RealizedActionStatusId THEN A.Duration ELSE 0 END 'ActionTotalDuration',
		            CASE WHEN A.ActionStatusId = @RealizedActionStatusId 
                        THEN (SELECT SUM(WorkedSurface)
					          FROM PV.ActionSupport
					          WHERE ActionId = A.Id AND DomainId = A.DomainId) 
                        ELSE 0 
                    END'ActionTotalWorkedSurface',
		            CASE WHEN A.ActionStatusId = @RealizedActionStatusId THEN ASupport.WorkedSurface ELSE 0 END 'ActionSupportWorkedSurface',

            -- **** Pour calcul des couts ****
		            CASE WHEN A.ActionStatusId = @RealizedActionStatusId THEN A.Id ELSE NULL END    'ActionId',
		            A.StartingDate	'ActionStartingDate',
		            A.EndingDate	'ActionEndingDate',
                    A.ActionStatusId 'ActionStatusId',
		            P.SupportId		'SupportId',
		            P.FarmId		'FarmId',
		            A.FarmGroupId	'FarmGroupId',
		            A.OperationId			'OperationId',
		            0, 0, 0, 0
            FROM PV.Plot P
	            INNER JOIN PV.Plot MainP ON P.MainPlotId = MainP.Id AND P.DomainId = MainP.DomainId
	            INNER JOIN PV.HarvestYear HY ON P.HarvestYearId = HY.Id AND P.DomainId = HY.DomainId
	            LEFT OUTER JOIN PV.ActionSupport ASupport ON ASupport.SupportId = P.SupportId AND P.DomainId = ASupport.DomainId
	            LEFT OUTER JOIN PV.Action A ON A.Id = ASupport.ActionId AND A.DomainId = ASupport.DomainId 
");

            // The optional joins come after the MainP join which, being an inner join, keeps only
            // plots whose MainPlotId matches a plot row.
            query.Append(CompleteOperationItemHarvestYearQueryJoin(filter));

            query.Append(@"
            WHERE P.HarvestYearId = @HarvestYearId
                AND P.FarmId IN (SELECT Id FROM @FarmIds)
                AND P.PVPlotKindId <> @TracePlotKindId 
                AND P.PVPlotKindId <> @NextUndersownPlotKindId 
                AND P.DomainId = @DomainId 
");

            // With needUndersownWithMainPlot true, undersown plots pass the kind filter and kind 4
            // plots are matched on their main plot's crop and variety.
            query.Append(CompleteOperationItemHarvestYearQueryWhere(filter, true));

            // Operation time is shared among supports by worked surface: an action of duration 120
            // over a total worked surface of 10, of which this support worked 4, gives 120 × 4 /
            // 10 = 48, and a zero total is replaced by 1. Equipment is priced per hour when
            // IsHourUnit is 1, otherwise per worked surface; labour uses a third price whose
            // dates, open ends allowed, cover the action; supplies use the weighted average price
            // for kind 1, the plain price for kind 2 and 0 otherwise.
            query.Append($@"

            -- Calcul du coût des opérations
            UPDATE #Result
            SET EquipmentCost = X.EquipmentCost
            FROM #Result R
	            INNER JOIN 
	            (SELECT	R.ActionId,
			            R.SupportId,
			            SUM(CASE WHEN EP.IsHourUnit = 1
		    		             THEN ISNULL(AS_E.Duration * EP.Price, 0)
					             ELSE ISNULL(R.ActionSupportWorkedSurface * EP.Price, 0)
				            END) EquipmentCost
	            FROM #Result R
		            INNER JOIN PV.ActionSupport_Equipment AS_E ON AS_E.ActionId = R.ActionId AND AS_E.SupportId = R.SupportId AND AS_E.DomainId = @DomainId
		            INNER JOIN PV.EquipmentPrice EP ON EP.EquipmentId = AS_E.EquipmentId AND EP.DomainId = AS_E.DomainId AND EP.HarvestYearId = @HarvestYearId
                WHERE R.ActionStatusId = @RealizedActionStatusId
	            GROUP BY R.ActionId, R.SupportId) X 
		            ON R.ActionId = X.ActionId AND R.SupportId = X.SupportId


            -- Calcul du coût de la main d'oeuvre
            UPDATE #Result
            SET ThirdCost = X.ThirdCost
            FROM #Result R
	            INNER JOIN 
	            (SELECT	R.ActionId, 
			            R.SupportId, 
			            SUM(ISNULL(AS_T.Duration * TP.Price, 0)) ThirdCost
	            FROM #Result R
			            INNER JOIN PV.ActionSupport_Third AS_T ON AS_T.ActionId = R.ActionId AND AS_T.SupportId = R.SupportId AND AS_T.DomainId = @DomainId
			            INNER JOIN PV.ThirdPrice TP ON TP.ThirdId = AS_T.ThirdId AND TP.DomainId = AS_T.DomainId
			            AND ((TP.StartingDate <= R.ActionStartingDate AND TP.EndingDate >= R.ActionEndingDate) 
			            OR (TP.StartingDate <= R.ActionStartingDate AND TP.EndingDate IS NULL)
			            OR (TP.StartingDate IS NULL AND TP.EndingDate >= R.ActionEndingDate)
			            OR (TP.StartingDate IS NULL AND TP.EndingDate IS NULL)) 
                WHERE R.ActionStatusId = @RealizedActionStatusId
	            GROUP BY R.ActionId, R.SupportId) X
		            ON R.ActionId = X.ActionId AND R.SupportId = X.SupportId


            -- Calcul du coût de l'opération
            UPDATE #Result
            SET OperationCost = ISNULL((ActionTotalDuration * ActionSupportWorkedSurface / (CASE WHEN ActionTotalWorkedSurface = 0 THEN 1 ELSE ActionTotalWorkedSurface END)) * OP.HourlyPrice, 0)
						            +	ISNULL(ActionSupportWorkedSurface * OP.SurfacePrice, 0)
            FROM #Result R
	            INNER JOIN PV.OperationPrice OP ON OP.OperationId = R.OperationId AND OP.DomainId = @DomainId AND OP.HarvestYearId = @HarvestYearId AND OP.FarmGroupId = R.FarmGroupId
            WHERE R.ActionStatusId = @RealizedActionStatusId


            -- Calcul du coût des appros
            UPDATE #Result
            SET SupplyCost = X.SupplyCost
            FROM #Result R
	            INNER JOIN 
	            (SELECT	R.ActionId, 
			            R.SupportId, 
			            SUM(CASE WHEN @SupplyCostKindId = 1
						            THEN ISNULL(AS_S.Quantity * SP.WeightedAveragePrice, 0)
						            ELSE CASE WHEN @SupplyCostKindId = 2
							            THEN ISNULL(AS_S.Quantity * SP.Price, 0)
							            ELSE 0
							             END
					            END) SupplyCost
	            FROM #Result R
		            INNER JOIN PV.ActionSupport_Supply AS_S ON AS_S.ActionId = R.ActionId AND AS_S.SupportId = R.SupportId AND AS_S.DomainId = @DomainId
		            INNER JOIN PV.SupplyPrice SP ON SP.SupplyId = AS_S.SupplyId AND SP.DomainId = AS_S.DomainId AND SP.FarmId = R.FarmId AND SP.HarvestYearId = @HarvestYearId
                WHERE R.ActionStatusId = @RealizedActionStatusId
	            GROUP By R.ActionId, R.SupportId) X
		            ON R.ActionId = X.ActionId AND R.SupportId = X.SupportId


            SELECT	R.CropId,
		            HCrop.Name	'CropName',
		            BCrop.BackgroundColor		'CropColor',
		            R.VarietyId,
		            HVariety.Name	'VarietyName',
		            BVariety.BackgroundColor	'VarietyColor',
                {SqlQueryService.GetResourceStringFromTarget("OK.NameResourceId", "OperationName")},
                    O.OperationKindId, 
                    BOK.BackgroundColor	'OperationColor',
		            O.Name				'SubOperationName',
                    O.Id                'SubOperationId',
		            R.YearId,
		            SUM(ActionSupportWorkedSurface * ActionTotalDuration / (CASE WHEN ActionTotalWorkedSurface = 0
                                                                                      THEN 1
                                                                                      ELSE ActionTotalWorkedSurface 
                                                                                 END)) Duration,
		            SUM(EquipmentCost + ThirdCost + SupplyCost + OperationCost) Cost
           FROM #Result R
 	            LEFT OUTER JOIN PV.Operation O ON R.OperationId = O.Id           
	            LEFT OUTER JOIN PV_System.OperationKind OK ON OK.Id = O.OperationKindId
	            LEFT OUTER JOIN PV.OperationKind_Aspect OK_A ON OK_A.OperationKindId = OK.Id AND OK_A.DomainId = OK.DomainId
	            LEFT OUTER JOIN PV.SurfaceAspect SAOK ON OK_A.AspectId = SAOK.SurfaceAspectId AND OK_A.DomainId = SAOK.DomainId
	            LEFT OUTER JOIN PV.Brush BOK ON SAOK.BrushId = BOK.Id AND SAOK.DomainId = BOK.DomainId
	            LEFT OUTER JOIN PV.Crop C ON R.CropId = C.CropId AND C.DomainId = @DomainId
	            LEFT OUTER JOIN PV.Harvest HCrop ON C.CropId = HCrop.Id	           
	            LEFT OUTER JOIN PV.Variety V ON R.VarietyId = V.VarietyId AND V.DomainId = @DomainId
	            LEFT OUTER JOIN PV.Harvest HVariety ON V.VarietyId = HVariety.Id
	            LEFT OUTER JOIN PV.SurfaceAspect SACrop ON C.AspectId = SACrop.SurfaceAspectId AND C.DomainId = SACrop.DomainId
	            LEFT OUTER JOIN PV.Brush BCrop ON SACrop.BrushId = BCrop.Id AND SACrop.DomainId = BCrop.DomainId
	            LEFT OUTER JOIN PV.SurfaceAspect SAVariety ON V.AspectId = SAVariety.SurfaceAspectId AND V.DomainId = SAVariety.DomainId
	            LEFT OUTER JOIN PV.Brush BVariety ON SAVariety.BrushId = BVariety.Id AND SAVariety.DomainId = BVariety.DomainId


            GROUP BY R.CropId, HCrop.Name, BCrop.BackgroundColor, R.VarietyId, HVariety.Name, BVariety.BackgroundColor, OK.NameResourceId, 
				    			O.OperationKindId, BOK.BackgroundColor, O.Name, O.Id, R.YearId
            ORDER BY CropName, VarietyName, OperationKindId, SubOperationName
           
            DROP TABLE #Result;");

            return query.ToString();
        }

        /// <summary>
        /// Returns the PAC and specification joins on alias P, each only when its list is
        /// non-empty; variety needs no join here because the operation conditions test P.VarietyId
        /// directly.
        /// </summary>
        private static string CompleteOperationItemHarvestYearQueryJoin(PlotFilter filter)
        {
            StringBuilder query = new StringBuilder();

            if (filter.PACCropIds != null && filter.PACCropIds.Count > 0)
                query.Append(" INNER JOIN PV.PlotPac PP ON PP.PlotPacId = P.Id AND PP.DomainId = P.DomainId ");
            if (filter.SpecificationIds != null && filter.SpecificationIds.Count > 0)
                query.Append(" INNER JOIN PV.Specification_Plot S_P ON S_P.PlotId = P.Id AND S_P.DomainId = P.DomainId ");

            return query.ToString();
        }

        private static string CompleteOperationItemHarvestYearQueryWhere(PlotFilter filter, bool needUndersownWithMainPlot)
        {
            StringBuilder query = new StringBuilder();

            query.Append(CompleteQueryWhere(filter, true, false, needUndersownWithMainPlot));

            if (!EnumerableHelper.IsNullOrEmpty(filter.CropIds))
            {
                query.Append(" AND ");

                if (filter.CropIds.Contains(Guid.Empty))
                {
                    if (needUndersownWithMainPlot)
                    {
                        query.Append(@" (
                                           (P.PVPlotKindId = 4 AND (MainP.CropId IS NULL OR MainP.CropId IN (SELECT Id FROM @CropIds))) 
			                                OR 
		                                   (P.PVPlotKindId <> 4 AND (P.CropId IS NULL OR P.CropId IN (SELECT Id FROM @CropIds)))
                                          ) ");
                    }
                    else
                    {
                        query.Append(@" (P.CropId IS NULL OR P.CropId IN (SELECT Id FROM @CropIds)) ");
                    }
                }
                else
                {
                    if (needUndersownWithMainPlot)
                    {
                        query.Append(@" (
                                           (P.PVPlotKindId = 4 AND MainP.CropId IN (SELECT Id FROM @CropIds)) 
			                                OR 
		                                   (P.PVPlotKindId <> 4 AND P.CropId IN (SELECT Id FROM @CropIds))
                                          ) ");
                    }
                    else
                    {
                        query.Append(@" P.CropId IN (SELECT Id FROM @CropIds) ");
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(filter.VarietyIds))
            {
                query.Append(" AND ");

                if (filter.VarietyIds.Contains(Guid.Empty))
                {
                    if (needUndersownWithMainPlot)
                    {
                        query.Append(@" (
                                           (P.PVPlotKindId = 4 AND (MainP.VarietyId IS NULL OR MainP.VarietyId IN (SELECT Id FROM @VarietyIds))) 
			                                OR 
		                                   (P.PVPlotKindId <> 4 AND (P.VarietyId IS NULL OR P.VarietyId IN (SELECT Id FROM @VarietyIds)))
                                          ) ");
                    }
                    else
                    {
                        query.Append(@" (P.VarietyId IS NULL OR P.VarietyId IN (SELECT Id FROM @VarietyIds)) ");
                    }
                }
                else
                {
                    if (needUndersownWithMainPlot)
                    {
                        query.Append(@" (
                                           (P.PVPlotKindId = 4 AND MainP.VarietyId IN (SELECT Id FROM @VarietyIds)) 
			                                OR 
		                                   (P.PVPlotKindId <> 4 AND P.VarietyId IN (SELECT Id FROM @VarietyIds))
                                          ) ");
                    }
                    else
                    {
                        query.Append(@" P.VarietyId IN (SELECT Id FROM @VarietyIds) ");
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(filter.SpecificationIds))
            {
                query.Append(" AND S_P.SpecificationId IN (SELECT Id FROM @SpecificationIds) ");
            }

            return query.ToString();
        }

        /// <summary>
        /// Builds the second operation query: total surface per plot crop and variety, and quantity
        /// as the sum of surface times realized yield for locked plots only, with null yields
        /// counting as 0. It excludes trace and next-undersown plots and applies the same filter
        /// conditions without main-plot handling, since there is no MainP join here.
        /// </summary>
        private static string ComputeOperationItemHarvestYearSurfaceAndQuantityQuery(PlotFilter filter)
        {
            StringBuilder query = new StringBuilder();

            query.Append(@"   SELECT	P.CropId,
		                                P.VarietyId,
		                                SUM(P.Surface) Surface,
		                                SUM(CASE WHEN IsRealizedYieldLocked =1 
                                                 THEN ISNULL(P.RealizedYield, 0) * P.Surface
                                                 ELSE 0
                                            END)    Quantity
                                FROM PV.Plot P ");
            query.Append(CompleteOperationItemHarvestYearQueryJoin(filter));
            query.Append(@"
                                WHERE P.HarvestYearId = @HarvestYearId
                                    AND P.FarmId IN (SELECT Id FROM @FarmIds)
	                                AND P.DomainId = @DomainId 
                                    AND P.PVPlotKindId <> @TracePlotKindId 
                                    AND P.PVPlotKindId <> @NextUndersownPlotKindId ");

            query.Append(CompleteOperationItemHarvestYearQueryWhere(filter, false));

            query.Append(@"   
                                GROUP BY P.CropId, P.VarietyId
                                ORDER BY P.CropId, P.VarietyId");

            return query.ToString();
        }

        #endregion for OperationItem

        #region for OperationItemLegend

        /// <summary>
        /// Returns the operation kinds that have a colour through their aspect and brush, ordered
        /// by id, for the legend; the inner joins drop kinds without a brush. The session is marked
        /// complete without checking br.
        /// </summary>
        public static BusinessResult<List<OperationItemLegend>> LoadOperationItemLegend()
        {
            BusinessResult<List<OperationItemLegend>> br = new BusinessResult<List<OperationItemLegend>>();

            string query = $@"
                            SELECT {SqlQueryService.GetResourceStringFromTarget("OK.NameResourceId", "OperationName")},
                                   OK.Id OperationKindId,
	                               BOK.BackgroundColor Color
                            FROM PV_System.OperationKind OK 
	                            INNER JOIN PV.OperationKind_Aspect OK_A ON OK_A.OperationKindId = OK.Id AND OK_A.DomainId = OK.DomainId
	                            INNER JOIN PV.SurfaceAspect SAOK ON OK_A.AspectId = SAOK.SurfaceAspectId AND OK_A.DomainId = SAOK.DomainId
	                            INNER JOIN PV.Brush BOK ON SAOK.BrushId = BOK.Id AND SAOK.DomainId = BOK.DomainId
                            ORDER BY OK.Id;";

            var legends = new List<OperationItemLegend>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var line = new OperationItemLegend()
                            {
                                OperationName = SqlQueryService.GetStringFromDataReader(dataReader, "OperationName"),
                                OperationKindId = SqlQueryService.GetInt32FromDataReader(dataReader, "OperationKindId"),
                                Color = SqlQueryService.GetInt32FromDataReader(dataReader, "Color")
                            };

                            // The ManualAction kind is filtered out in code, comparing the id as
                            // invariant text with the data value EnumHelper gives for that kind.
                            if (line.OperationKindId.ToString(CultureInfo.InvariantCulture) != EnumHelper.GetDataValue((OperationKinds.ManualAction)))
                            {
                                legends.Add(line);
                            }
                        }
                    }
                }

                session.Complete();
            }

            br.Value = legends;
            return br;
        }

        #endregion for OperationItemLegend
    }
}

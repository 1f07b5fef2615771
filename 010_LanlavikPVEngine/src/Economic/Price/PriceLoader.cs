/*
 * Computes per-supply prices for one farm and harvest year from stock movements read from SQL.
 * Execute first loads harvest years, supplies and the farm through per-instance caches, seeds a
 * price for each supply, and reads stored prices for that year and earlier ones. For the supplies
 * that need it, it then loads inputs (supply entries, transfer invoices, pickings) and outputs
 * (supply entries, transfer invoices, actions, maintenances). These are date-sorted and grouped by
 * supply and harvest year, outputs are matched FIFO against inputs, and each price not yet updated
 * gets a new weighted average and ending stock price. Execute checks the shared BusinessResult
 * after each loading step and stops at the first failure.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Economic.Price;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Price
{
    public class PriceLoader
    {
        // caches session (réinitialisés uniquement si besoin)
        private readonly Supplies _suppliesCache = new Supplies();
        /// <summary>
        /// Loaded on the first LoadHarvestYears call and then reused for the life of the instance;
        /// Init does not clear it.
        /// </summary>
        private HarvestYears _harvestYearsCache;
        /// <summary>
        /// Keyed by FarmId and filled on demand by LoadFarm; entries stay across Init and Execute
        /// calls, so a farm is read from the database once per instance.
        /// </summary>
        private readonly Dictionary<Guid, Farm> _farmsCache = new Dictionary<Guid, Farm>();

        /// <summary>
        /// Backing field for BR; it can be null until BR is read, because the getter creates a
        /// result on demand.
        /// </summary>
        private BusinessResult _br;

        /// <summary>
        /// Composite key of a supply id and an entry id, so rows that share both collapse into one
        /// Input or Output in AddInput and AddOutput.
        /// </summary>
        private struct IdxSupplyEntry
        {
            private readonly Guid _supplyId;
            private readonly Guid _entryId;

            public IdxSupplyEntry(Guid supplyId, Guid entryId)
            {
                this._supplyId = supplyId;
                this._entryId = entryId;
            }

            /// <summary>
            /// Hashes through a two-Guid tuple so the hash agrees with Equals, which compares the
            /// same two fields.
            /// </summary>
            public override int GetHashCode()
            {
                return new Tuple<Guid, Guid>(_supplyId, _entryId).GetHashCode();
            }

            /// <summary>
            /// Equal only to another IdxSupplyEntry whose supply id and entry id both match; any
            /// other object, including null, is unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is IdxSupplyEntry
                    && this._supplyId.Equals(((IdxSupplyEntry)obj)._supplyId)
                    && this._entryId.Equals(((IdxSupplyEntry)obj)._entryId);
            }
        }

        /// <summary>
        /// The getter never returns null: after Init or a null constructor argument, the next read
        /// creates a fresh BusinessResult, which every loader and data session shares.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null)
                    _br = new BusinessResult();
                return _br;
            }
            set { _br = value; }
        }
        public ConnectBase Connect { get; set; }
        /// <summary>
        /// When true, LoadMovements reloads movements for every supply; when false, only for
        /// supplies whose price is not yet flagged as updated.
        /// </summary>
        public bool LoadUpdatedPrice { get; set; }

        // Ressource économique
        public HarvestYears HarvestYears { get; private set; }
        public Supplies Supplies { get; private set; }
        public SuppliesInputs SuppliesInputs { get; private set; }
        public SuppliesOutputs SuppliesOutputs { get; private set; }
        public Farm Farm { get; private set; }
        /// <summary>
        /// Rebuilt at each Execute; holds one SuppliesPrice for the studied harvest year plus one
        /// for each earlier year found in stored prices.
        /// </summary>
        public HarvestYearsPrice Prices { get; private set; }

        // paramètres
        public HashSet<Guid> SupplyIds { get; set; }
        /// <summary>
        /// Used as the farm cache key, the farm filter of stored prices and the FarmId stamped on
        /// every Price.
        /// </summary>
        public Guid FarmId { get; set; }
        /// <summary>
        /// Must be the id of a harvest year that LoadHarvestYears returns, since LoadPrice looks it
        /// up to seed the default prices.
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Delegates with nulls, so BR is created lazily and Connect must be set before Execute.
        /// </summary>
        public PriceLoader()
            : this(null, null)
        {
        }

        public PriceLoader(BusinessResult businessResult, ConnectBase connect)
        {
            this.BR = businessResult;
            this.Connect = connect;
        }

        /// <summary>
        /// Clears inputs, parameters and results so the instance can be reused, but leaves the
        /// supply, harvest year and farm caches in place; SupplyIds, FarmId, HarvestYearId and
        /// Connect must be set again before the next Execute.
        /// </summary>
        public void Init()
        {
            this.BR = null;
            this.Connect = null;
            this.LoadUpdatedPrice = false;
            this.HarvestYears = null;
            this.Supplies = null;
            this.SuppliesInputs = null;
            this.SuppliesOutputs = null;
            this.Farm = null;
            this.Prices = null;
            this.SupplyIds = null;
            this.FarmId = Guid.Empty;
            this.HarvestYearId = Guid.Empty;
        }

        /// <summary>
        /// Runs HarvestYearLoader only when the cache is empty; later calls reuse the cached list
        /// even if Connect has changed.
        /// </summary>
        private void LoadHarvestYears()
        {
            if (_harvestYearsCache == null)
            {
                HarvestYearLoader hol = new HarvestYearLoader(BR, Connect);
                _harvestYearsCache = hol.GetHarvestYears();
            }
            HarvestYears = _harvestYearsCache;
        }

        /// <summary>
        /// Loads only the requested ids missing from the cache, then rebuilds Supplies with one
        /// entry per requested id taken from the cache.
        /// </summary>
        private void LoadSupplies()
        {
            // supplies not yet in cache
            IEnumerable<Guid> toLoad = SupplyIds.Except(_suppliesCache.SupplyIds);
            // Except yields distinct ids, so with ids A and B requested and A already cached, only
            // B is sent to SupplyLoader.
            if (toLoad.Any())
            {
                SupplyLoader supplyLoader = new SupplyLoader(BR, Connect);
                Supplies loaded = supplyLoader.GetSupplies(toLoad.ToList());
                foreach (Guid supplyId in loaded.SupplyIds)
                    _suppliesCache.Add(loaded.Get(supplyId));
            }

            // A new Supplies instance is built on every run, so Supplies holds only the current
            // request, while the cache keeps every supply loaded so far.
            Supplies = new Supplies();
            foreach (Guid supplyId in SupplyIds)
                Supplies.Add(_suppliesCache.Get(supplyId));
        }

        /// <summary>
        /// Loads and caches the farm for FarmId on the first request; later requests for the same
        /// id reuse the cached Farm.
        /// </summary>
        private void LoadFarm()
        {
            if (!_farmsCache.ContainsKey(FarmId))
            {
                FarmLoader fl = new FarmLoader(BR, Connect);
                _farmsCache.Add(FarmId, fl.GetFarm(FarmId));
            }
            Farm = _farmsCache[FarmId];
        }

        /// <summary>
        /// Order matters: LoadPrice needs harvest years and supplies, LoadMovements needs the farm
        /// and the seeded prices, AffectInputs needs the grouped movements, and ComputePrice needs
        /// the consumption links that AffectInputs records.
        /// </summary>
        public void Execute()
        {

            // An empty request returns before Prices is rebuilt, so Prices keeps whatever the
            // previous run left; SupplyIds must not be null.
            if (SupplyIds.Count == 0)
                return;

            // Created before the loading steps so LoadPrice can register the harvest-year price
            // sets into it.
            Prices = new HarvestYearsPrice();

            // chargement des données de référence
            LoadHarvestYears();
            if (!BR.IsSuccess)
                return;

            // chargement des supplies /!\ supply qui peuvent/doivent être mis à des prix différents entre les ha étudiés
            LoadSupplies();
            if (!BR.IsSuccess)
                return;

            LoadFarm();
            if (!BR.IsSuccess)
                return;

            // chargement des prix 
            LoadPrice();
            if (!BR.IsSuccess)
                return;

            // chargement des mouvements relatif
            // - aux produits, entrées et sorties valorisantes
            // - aux invoices : Picking
            // - aux invoices : TransferInvoice
            // - aux interventions, Actions, passés et jours/saisies
            // - aux maintenances
            LoadMovements();
            // AffectInputs and ComputePrice only work in memory, so no BusinessResult check
            // follows them.
            if (!BR.IsSuccess)
                return;

            // Affectation inputs et outputs : fifo; mis à en cache
            AffectInputs();

            // calcul du prix
            ComputePrice();
        }

        // chargement des prix déjà existant

        private void LoadPrice()
        {
            // The studied harvest year; its YearId sets the upper bound for the stored prices read
            // below.
            HarvestYear harvestYear = HarvestYears.Get(HarvestYearId);

            // Seeded for the studied year only; earlier years get their SuppliesPrice only when a
            // stored row refers to them.
            SuppliesPrice harvestYearPriceDefault = new SuppliesPrice(harvestYear);
            Prices.Add(harvestYearPriceDefault);

            foreach (Supply supply in Supplies.Content)
            {
                // Each supply starts as not stored and not updated, so ComputePrice recomputes it
                // unless a stored row says otherwise.
                Price price = new Price(supply, harvestYear) { IsInSupplyPrice = false, IsUpdated = false, FarmId = FarmId };
                harvestYearPriceDefault.Add(price);
            }

            // Reads stored prices for this farm and these supplies in the current domain, for
            // every harvest year whose YearId is at most the studied one.
            const string sql = "SELECT PV.SupplyPrice.IsUpdated as IsUpdated,\r\n" +
                "PV.SupplyPrice.SupplyId,\r\n" +
                "PV.SupplyPrice.Price as Price,\r\n" +
                "PV.SupplyPrice.WeightedAveragePrice as WeightedAveragePrice,\r\n" +
                "PV.SupplyPrice.EndingStockPrice as EndingStockPrice,\r\n" +
                "PV.SupplyPrice.HarvestYearId as HarvestYearId\r\n" +
                "FROM PV.SupplyPrice\r\n" +
                "INNER JOIN PV.HarvestYear ON PV.HarvestYear.Id = PV.SupplyPrice.HarvestYearId \r\n" +
                "AND PV.HarvestYear.DomainId = PV.SupplyPrice.DomainId\r\n" +
                "WHERE PV.SupplyPrice.DomainId = @DomainId" +
                "\r\n        AND PV.SupplyPrice.FarmId = @FarmId" +
                "\r\n        AND PV.HarvestYear.YearId <= @YearId" +
                "\r\n        AND PV.SupplyPrice.SupplyId IN (Select Id FROM @SupplyIds);";
            // The session is completed only when BR is still successful after the read; otherwise
            // it is disposed without Complete.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(sql))
            {

                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@FarmId", FarmId);
                command.SetParam("@HarvestYearId", harvestYear.HarvestYearId);
                command.SetParam("@YearId", harvestYear.YearId);

                // Passes the supply ids as a table-valued parameter, which the IN clause reads
                // with SELECT Id.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", Supplies.Content.Select(item => item.Id)));

                using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = command.ExecuteReader())
                    while (dataReader.Read())
                    {
                        // A row may belong to an earlier harvest year than the studied one; the
                        // price set for that year is then found or created below.
                        Guid readHarvestYearId = dataReader.GetValue<Guid>("HarvestYearId");
                        Supply readSupply = Supplies.Get(dataReader.GetValue<Guid>("SupplyId"));

                        HarvestYear readHarvestYear = HarvestYears.Get(readHarvestYearId);
                        SuppliesPrice readSuppliesPrice = Prices.Get(readHarvestYear);
                        if (readSuppliesPrice == null)
                        {
                            readSuppliesPrice = new SuppliesPrice(readHarvestYear);
                            Prices.Add(readSuppliesPrice);
                        }

                        // For the studied year this finds the seeded Price; for an earlier year a
                        // new Price is created on the first row that refers to it.
                        Price readPrice = readSuppliesPrice.Get(readSupply);
                        if (readPrice == null)
                        {
                            readPrice = new Price(readSupply, readHarvestYear);
                            readSuppliesPrice.Add(readPrice);
                        }

                        // Marks the price as already present in PV.SupplyPrice.
                        readPrice.IsInSupplyPrice = true;
                        // Any value other than 0, including the -1 fallback, flags the price as
                        // updated, which excludes it from ComputePrice.
                        readPrice.IsUpdated = dataReader.GetValue<short>("IsUpdated", -1) != 0;

                        // The weighted average stays nullable; ComputePrice later compares it with
                        // the recomputed value to set PriceHasChanged.
                        readPrice.WeightedAveragePrice = dataReader.GetNullableValue<decimal>("WeightedAveragePrice");
                        readPrice.EndingStockPrice = dataReader.GetValue<decimal>("EndingStockPrice", 0);

                        readPrice.FarmId = FarmId;
                    }
                // Completes the session only if no error was recorded during the read.
                if (BR.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Builds SuppliesInputs and SuppliesOutputs, grouped by supply and then harvest year, from
        /// every movement source.
        /// </summary>
        private void LoadMovements()
        {
            List<Input> inputList = new List<Input>();
            List<Output> outputList = new List<Output>();

            // With LoadUpdatedPrice false, supplies whose stored price is already updated are left
            // out, so they get no inputs or outputs.
            List<Supply> pricesToLoad = LoadUpdatedPrice ? Supplies.Content : Prices.SuppliesNotUpdated;

            // Both containers are recreated even when nothing is loaded, so AffectInputs and
            // ComputePrice always find them.
            SuppliesInputs = new SuppliesInputs();
            SuppliesOutputs = new SuppliesOutputs();

            if (pricesToLoad.Count > 0)
            {
                // Refreshes inventory stock for these supplies before reading movements; Connect
                // must actually be a Connect instance, or the cast throws InvalidCastException.
                Lanlavik.PV.Engine.Economic.Stock.StockEngine.UpdateInventoryStock((Connect)Connect, Farm, pricesToLoad.Select(item => item.Id).ToList(), BR);

                LoadMovementFromSupplyEntry(pricesToLoad, inputList, outputList);

                LoadTransferInvoices(pricesToLoad, inputList, outputList);

                LoadPicking(pricesToLoad, inputList);

                // Only supplies with at least one input are passed to LoadActions and
                // LoadMaintenances, so consumptions of supplies without inputs are not read from
                // those sources.
                HashSet<Supply> supplies = new HashSet<Supply>(inputList.Select(item => item.Supply));

                LoadActions(supplies, outputList);

                LoadMaintenances(supplies, outputList);

                // Sorting before grouping matters: LINQ GroupBy keeps source order inside each
                // group, so every per-supply, per-year list below is in date order, as the FIFO
                // walk in AffectInputs needs.
                outputList = outputList.OrderBy(item => item.Date).ToList();
                inputList = inputList.OrderBy(item => item.Date).ToList();

                // inputs par années de récolte
                foreach (var inputsBySupply in inputList.GroupBy(item => item.Supply))
                {
                    // Inputs are added to the HarvestYearInputs that SuppliesInputs returns for
                    // the supply, one list per harvest year.
                    HarvestYearInputs harvestYearInputs = SuppliesInputs.Get(inputsBySupply.Key);
                    foreach (var inputsByHarvestYear in inputsBySupply.GroupBy(input => input.HarvestYear))
                    {
                        harvestYearInputs.Add(inputsByHarvestYear.Key, inputsByHarvestYear.ToList());
                    }
                }

                // Outputs get a new HarvestYearOutputs per supply, which is registered in
                // SuppliesOutputs once every harvest year has been added.
                foreach (var outputsBySupply in outputList.GroupBy(item => item.Supply))
                {
                    HarvestYearOutputs harvestOutputs = new HarvestYearOutputs();
                    foreach (var outputsByHarvestYear in outputsBySupply.GroupBy(input => input.HarvestYear))
                    {
                        harvestOutputs.Add(outputsByHarvestYear.Key, outputsByHarvestYear.ToList());
                    }
                    SuppliesOutputs.Add(outputsBySupply.Key, harvestOutputs);
                }

            }
        }

        /// <summary>
        /// Reads transfer invoice lines where a managed farm is the source or the destination, and
        /// turns them into inputs or outputs keyed by supply and invoice.
        /// </summary>
        private void LoadTransferInvoices(List<Supply> supplies, List<Input> inputList, List<Output> outputList)
        {
            // The two halves of the UNION ALL differ only in the farm side they filter on and in
            // the literal ItemKind value, which ReadTransferInvoice casts to decide between input
            // and output.
            const string sql = "SELECT TI.Id" +
                "\r\n\t, TI.HarvestYearId" +
                "\r\n\t, TI.InvoiceDate" +
                "\r\n\t, 9 AS ItemKind" +
                "\r\n\t, TII.SupplyId" +
                "\r\n\t, TII.Price" +
                "\r\n\t, TII.Quantity" +
                "\r\nFROM PV.TransferInvoice TI" +
                "\r\nINNER JOIN PV.TransferInvoiceItem TII ON TI.DomainId = TII.DomainId AND TI.Id = TII.TransferInvoiceId" +
                "\r\nWHERE TI.DomainId = @DomainId" +
                "\r\nAND TI.SourceFarmId IN (SELECT Id FROM @FarmIds)" +
                "\r\nAND TII.SupplyId IN (SELECT Id FROM @SupplyIds)" +
                "\r\nUNION ALL" +
                "\r\nSELECT TI.Id" +
                "\r\n\t, TI.HarvestYearId" +
                "\r\n\t, TI.InvoiceDate" +
                "\r\n\t, 8 AS ItemKind" +
                "\r\n\t, TII.SupplyId" +
                "\r\n\t, TII.Price" +
                "\r\n\t, TII.Quantity" +
                "\r\nFROM PV.TransferInvoice TI" +
                "\r\nINNER JOIN PV.TransferInvoiceItem TII ON TI.DomainId = TII.DomainId AND TI.Id = TII.TransferInvoiceId" +
                "\r\nWHERE TI.DomainId = @DomainId" +
                "\r\nAND TI.DestinationFarmId IN (SELECT Id FROM @FarmIds)" +
                "\r\nAND TII.SupplyId IN (SELECT Id FROM @SupplyIds)"
                ;

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(sql))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                // Every farm in Farm.ManagedFarmsIds counts as this farm, for either side of a
                // transfer.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", Farm.ManagedFarmsIds()));

                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplies.Select(item => item.Id)));
                using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = command.ExecuteReader())
                {
                    // Fresh dictionaries per query: lines sharing a supply and an invoice are
                    // merged within this source only, never with entries from other sources.
                    Dictionary<IdxSupplyEntry, Output> outputs = new Dictionary<IdxSupplyEntry, Output>();
                    Dictionary<IdxSupplyEntry, Input> inputs = new Dictionary<IdxSupplyEntry, Input>();
                    while (dataReader.Read())
                        ReadTransferInvoice(inputs, outputs, dataReader);
                    // Dictionary value order is not the date order; LoadMovements sorts the
                    // combined lists afterwards.
                    inputList.AddRange(inputs.Values);
                    outputList.AddRange(outputs.Values);
                }
                if (BR.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Maps one invoice line to an input or an output according to the literal ItemKind of the
        /// query half that produced it.
        /// </summary>
        private void ReadTransferInvoice(Dictionary<IdxSupplyEntry, Input> inputs, Dictionary<IdxSupplyEntry, Output> outputs, Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader)
        {
            // The ItemKind column holds one of the two literals from the query, cast here to the
            // enum.
            Lanlavik.PV.Common.Economic.Supply.ItemKind itemKind = (Lanlavik.PV.Common.Economic.Supply.ItemKind)dataReader.GetValue<int>("ItemKind");
            decimal quantity = dataReader.GetValue<decimal>("Quantity", decimal.Zero);
            Guid supplyId = dataReader.GetValue<Guid>("SupplyId");
            DateTime date = dataReader.GetValue<DateTime>("InvoiceDate");
            HarvestYear harvestYear = HarvestYears.Get(dataReader.GetValue<Guid>("HarvestYearId"));
            decimal price = dataReader.GetValue<decimal>("Price", decimal.Zero);
            Guid supplyEntryId = dataReader.GetValue<Guid>("Id");
            Lanlavik.PV.Engine.Economic.Utility.Supply supply = Supplies.Get(supplyId);

            // Transfer inputs keep the invoice price and merge with other lines of the same
            // invoice and supply through AddQty.
            if (itemKind == Lanlavik.PV.Common.Economic.Supply.ItemKind.InternalTransfertSupplyInput)
                AddInput(inputs, itemKind, quantity, supplyId, date, harvestYear, price, supplyEntryId, supply);

            // Passing SupplyEntryKind.Output means AddOutput stores no price on the output; a row
            // of any other kind is ignored.
            if (itemKind == Lanlavik.PV.Common.Economic.Supply.ItemKind.InternalTransfertSupplyOutput)
                AddOutput(outputs, SupplyEntryKind.Output, itemKind, quantity, supplyId, date, harvestYear, price, supplyEntryId);
        }

        /// <summary>
        /// FIFO allocation per supply: outputs are taken in order and each consumes the oldest
        /// input that still has quantity, advancing through NextInput as inputs run out.
        /// </summary>
        private void AffectInputs()
        {
            foreach (KeyValuePair<Supply, HarvestYearOutputs> supplyOutput in SuppliesOutputs.Content)
            {
                // The current input carries over from one output to the next of the same supply,
                // so a partly used input keeps serving later outputs.
                Input currentInput = SuppliesInputs.Get(supplyOutput.Key).OrderedInputs.FirstOrDefault();
                foreach (Output output in supplyOutput.Value.OrderedOutputs())
                {
                    // Example: with inputs of 10 and then 5 available, an output of 12 takes 10
                    // from the first, advances, and takes the remaining 2 from the second.
                    decimal remainingQty = output.Quantity;
                    // When inputs run out, the rest of the output quantity is left with no origin
                    // and the remaining outputs of the supply get none at all.
                    while (currentInput != null && remainingQty > 0)
                    {
                        // Strictly greater: when availability equals the need, the else branch
                        // takes it all and advances, so a fully used input is never revisited.
                        if (currentInput.GetAvailableQuantity() > remainingQty)
                        {
                            currentInput.Consommations.Add(output, remainingQty);
                            output.Origins.Add(currentInput, remainingQty);
                            remainingQty = 0;
                        }
                        else
                        {
                            // Takes everything left on this input, even zero, and records the link
                            // on both sides before moving to the next input.
                            decimal affectedQty = currentInput.GetAvailableQuantity();
                            currentInput.Consommations.Add(output, affectedQty);
                            output.Origins.Add(currentInput, affectedQty);
                            // Advances to the next input in the chain; null ends the allocation
                            // for this supply.
                            currentInput = currentInput.NextInput;
                            remainingQty = remainingQty - affectedQty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes every price that is not yet updated, across all harvest years in Prices, and
        /// flags it for saving.
        /// </summary>
        private void ComputePrice()
        {
            foreach (SuppliesPrice prices in Prices.HarvestYearsPrices)
            {
                // Prices read as updated from PV.SupplyPrice are left untouched here, even if
                // LoadUpdatedPrice reloaded their movements.
                var pricesNotUpdated = prices.Prices.Where(price => !price.IsUpdated);
                foreach (Price price in pricesNotUpdated)
                {
                    HarvestYearInputs inputs = SuppliesInputs.Get(price.Supply);
                    HarvestYear harvestYear = price.HarvestYear;
                    HarvestYearOutputs outputs = SuppliesOutputs.Get(price.Supply);

                    decimal? oldValue = price.WeightedAveragePrice;
                    // A supply with no outputs gets a null weighted average.
                    price.WeightedAveragePrice = outputs?.GetWeightedAveragePrice(harvestYear);
                    // The ending stock price comes from the supply's inputs for this harvest year.
                    price.EndingStockPrice = inputs.GetEndingStockPrice(harvestYear);
                    price.IsUpdated = true;
                    price.NeedSave = true;
                    // Null against a value counts as a change; two nulls do not.
                    price.PriceHasChanged = oldValue != price.WeightedAveragePrice;

                    // Tiny differences do not count: 1.23456781 and 1.23456784 both round to
                    // 1.2345678 at seven decimals, so PriceHasChanged is cleared.
                    if (price.WeightedAveragePrice != null && oldValue != null && Math.Round((decimal)price.WeightedAveragePrice, 7) == Math.Round((decimal)oldValue, 7))
                    {
                        price.PriceHasChanged = false;
                    }
                }
            }
        }

        /// <summary>
        /// Charge les entrées et sorties de produits depuis les entrées de produits.
        /// </summary>
        /// <param name="supplies">Liste de produits.</param>
        private void LoadMovementFromSupplyEntry(List<Supply> supplies, List<Input> inputList, List<Output> outputList)
        {
            const string sql = "SELECT " +
                "\r\n    PV.ItemSupplyEntry.Price as Price," +
                "\r\n    PV.ItemSupplyEntry.Quantity as Quantity," +
                "\r\n    PV.ItemSupplyEntry.DiscountAmount as DiscountAmount," +
                "\r\n    PV.SupplyEntry.EntryDate as EntryDate," +
                "\r\n    PV.ItemSupplyEntry.SupplyId as SupplyId," +
                "\r\n    PV.SupplyEntry.HarvestYearId as HarvestYearId," +
                "\r\n    PV.SupplyEntry.Id as SupplyEntryId," +
                "\r\n    PV.SupplyEntry.SupplyEntryKindId as SupplyEntryKindId," +
                "\r\n    PV.ItemSupplyEntry.StockBeforeEntry as StockBeforeEntry," +
                "\r\n    PV.ItemSupplyEntry.PurchaseUnit as PurchaseUnit" +
                "\r\nFROM PV.ItemSupplyEntry" +
                "\r\n    inner join PV.SupplyEntry" +
                "\r\non PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId" +
                "\r\nWHERE PV.SupplyEntry.DomainId = @DomainId" +
                "\r\n    AND PV.SupplyEntry.FarmId IN (SELECT Id FROM @FarmIds)" +
                "\r\n    AND PV.ItemSupplyEntry.SupplyId IN (Select Id FROM @SupplyIds)" +
                "\r\n     ;";
            // Reads supply entry lines for the managed farms and these supplies, merging lines of
            // the same entry and supply through the dictionaries.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(sql))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", Farm.ManagedFarmsIds()));

                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplies.Select(item => item.Id)));
                using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = command.ExecuteReader())
                {
                    // Keyed by supply and entry, so several lines of one entry for the same supply
                    // become a single input or output.
                    Dictionary<IdxSupplyEntry, Output> outputs = new Dictionary<IdxSupplyEntry, Output>();
                    Dictionary<IdxSupplyEntry, Input> inputs = new Dictionary<IdxSupplyEntry, Input>();
                    while (dataReader.Read())
                    {
                        ReadSupplyEntry(inputs, outputs, dataReader);
                    }
                    inputList.AddRange(inputs.Values);
                    outputList.AddRange(outputs.Values);
                }
                if (BR.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Turns one supply entry line into an input or an output, after adjusting quantity and
        /// price for transfers, discounts and purchase units.
        /// </summary>
        private void ReadSupplyEntry(Dictionary<IdxSupplyEntry, Input> inputs, Dictionary<IdxSupplyEntry, Output> outputs, Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader)
        {
            SupplyEntryKind readSupplyEntryKind = (SupplyEntryKind)dataReader.GetValue<int>("SupplyEntryKindId");
            // VirtualInput and Transfer get their own item kinds; every other entry kind keeps
            // ItemKind.Input, including those that end up as outputs.
            ItemKind itemKind = ItemKind.Input;
            if (readSupplyEntryKind == SupplyEntryKind.VirtualInput)
                itemKind = ItemKind.VirtualInput;
            else if (readSupplyEntryKind == SupplyEntryKind.Transfer)
                itemKind = ItemKind.SupplyInternTransfer;

            decimal stockBeforeEntry = dataReader.GetValue<decimal>("StockBeforeEntry", decimal.Zero);
            decimal quantity = dataReader.GetValue<decimal>("Quantity", decimal.Zero);
            Guid supplyId = dataReader.GetValue<Guid>("SupplyId");
            DateTime date = dataReader.GetValue<DateTime>("EntryDate");
            HarvestYear harvestYear = HarvestYears.Get(dataReader.GetValue<Guid>("HarvestYearId"));
            decimal price = dataReader.GetValue<decimal>("Price", decimal.Zero);
            Guid supplyEntryId = dataReader.GetValue<Guid>("SupplyEntryId");
            decimal discountAmount = dataReader.GetValue<decimal>("DiscountAmount", decimal.Zero);
            bool isPurchase = dataReader.GetValue<short>("PurchaseUnit", -1) != 0;

            // For a transfer the movement is the difference from the stock before entry: 40 with
            // 25 before gives +15, an input; 20 with 25 before gives -5, an output of 5.
            if (readSupplyEntryKind == SupplyEntryKind.Transfer)
                quantity = quantity - stockBeforeEntry;

            Supply supply = Supplies.Get(supplyId);

            // Spreads the discount over the quantity: price 10, quantity 4 and discount 6 give (40
            // - 6) / 4 = 8.5 per unit.
            if (discountAmount != decimal.Zero)
            {
                price = ((price * quantity) - discountAmount) / quantity;
            }

            // Conversion comes after the discount so the discount is spread in the line's own
            // unit; both quantity and price are then converted with the supply's purchase
            // conversions.
            if (isPurchase)
            {
                quantity = supply.ConvertPurchaseQuantity(quantity);
                price = supply.ConvertPurchasePrice(price);
            }

            // Only plain inputs and transfers with a positive net movement become inputs; virtual
            // inputs, zero or negative transfers and every other kind become outputs.
            if (readSupplyEntryKind == SupplyEntryKind.Input
                || (readSupplyEntryKind == SupplyEntryKind.Transfer && quantity > decimal.Zero))
            {
                AddInput(inputs, itemKind, quantity, supplyId, date, harvestYear, price, supplyEntryId, supply);
            }
            else
            {
                // The entry kind is passed along because AddOutput keeps a price only for virtual
                // inputs.
                AddOutput(outputs, readSupplyEntryKind, itemKind, quantity, supplyId, date, harvestYear, price, supplyEntryId);
            }
        }

        /// <summary>
        /// Creates or merges an output keyed by supply and entry; quantities are stored as absolute
        /// values.
        /// </summary>
        private void AddOutput(Dictionary<IdxSupplyEntry, Output> outputs, SupplyEntryKind kind, ItemKind itemKind, decimal quantity, Guid supplyId, DateTime date, HarvestYear harvestYear, decimal price, Guid supplyEntryId)
        {
            // A repeated key means another line of the same entry for the same supply, so it is
            // merged instead of added.
            IdxSupplyEntry idxSupplyEntry = new IdxSupplyEntry(supplyId, supplyEntryId);
            if (!outputs.ContainsKey(idxSupplyEntry))
            {
                Output output = new Output
                {
                    Date = date,
                    HarvestYear = harvestYear,
                    Quantity = quantity < 0 ? -quantity : quantity,
                    Supply = Supplies.Get(supplyId),
                    ItemKind = itemKind
                };
                // Only virtual inputs carry their own price; other outputs are left without one.
                if (kind == SupplyEntryKind.VirtualInput)
                {
                    output.Price = price;
                }
                outputs[idxSupplyEntry] = output;
            }
            else
            {
                Output currentOutput = outputs[idxSupplyEntry];
                // Example of a virtual input merge: 4 at 10 plus 6 at 15 gives a quantity of 10
                // and a price of (40 + 90) / 10 = 13.
                decimal totalQty = currentOutput.Quantity + (quantity < 0 ? -quantity : quantity);
                if (kind == SupplyEntryKind.VirtualInput)
                {
                    decimal weightedPrice = 0;
                    // A zero total would divide by zero, so the two prices are averaged instead.
                    if (totalQty != 0)
                        weightedPrice = ((currentOutput.Price.Value * currentOutput.Quantity) + (quantity * price)) / totalQty;
                    else
                        weightedPrice = ((currentOutput.Price.Value + price) / 2);
                    currentOutput.Price = weightedPrice;
                }
                currentOutput.Quantity = totalQty;
            }
        }

        /// <summary>
        /// Creates or merges an input keyed by supply and entry; a merge combines quantity and
        /// price through AddQty.
        /// </summary>
        private static void AddInput(Dictionary<IdxSupplyEntry, Input> inputs, ItemKind itemKind, decimal quantity, Guid supplyId, DateTime date, HarvestYear harvestYear, decimal price, Guid supplyEntryId, Supply supply)
        {
            IdxSupplyEntry idxSupplyEntry = new IdxSupplyEntry(supplyId, supplyEntryId);
            // The first line of an entry and supply fixes the date, harvest year and item kind;
            // later lines change only quantity and price.
            if (!inputs.ContainsKey(idxSupplyEntry))
            {
                Input input = new Input
                {
                    Date = date,
                    HarvestYear = harvestYear,
                    Price = price,
                    Quantity = quantity,
                    SupplyEntryId = supplyEntryId,
                    Supply = supply,
                    ItemKind = itemKind
                };
                inputs[idxSupplyEntry] = input;
            }
            else
            {
                AddQty(inputs[idxSupplyEntry], quantity, price);
            }
        }

        /// <summary>
        /// Folds a quantity at a price into an input using a quantity-weighted average: 10 at 2
        /// plus 5 at 5 gives 15 at (20 + 25) / 15 = 3.
        /// </summary>
        private static void AddQty(Input input, decimal quantity, decimal price)
        {
            decimal totalQty = input.Quantity + quantity;
            decimal weightedPrice = 0;
            // When the quantities cancel to zero, the plain average of the two prices is kept to
            // avoid dividing by zero.
            if (totalQty != 0)
                weightedPrice = ((input.Price * input.Quantity) + (quantity * price)) / totalQty;
            else
                weightedPrice = ((input.Price + price) / 2);
            input.Quantity = totalQty;
            input.Price = weightedPrice;
        }

        /// <summary>
        /// Charge les entrées et sorties de produits depuis les maintenances.
        /// </summary>
        /// <param name="supplies">Liste de produits.</param>
        private void LoadMaintenances(HashSet<Supply> supplies, List<Output> outputList)
        {
            // Nothing to query when no supply has inputs; the repartition load below is also
            // skipped.
            if (supplies.Count == 0)
                return;

            const string sql = @"
SELECT 
    PV.EquipmentMaintenanceSupply.OtherSupplyId as SupplyId,
    PV.EquipmentMaintenance.HarvestYearId,
    PV.EquipmentMaintenance.StartingDate as Date,
    PV.EquipmentMaintenanceSupply.Quantity,
    PV.Equipment.FarmGroupId,
    PV.Equipment.Id as EquipmentId
FROM
	PV.EquipmentMaintenanceSupply
	INNER JOIN PV.EquipmentMaintenance ON PV.EquipmentMaintenance.Id = PV.EquipmentMaintenanceSupply.EquipmentMaintenanceId AND PV.EquipmentMaintenance.DomainId = PV.EquipmentMaintenanceSupply.DomainId
    INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.EquipmentMaintenance.EquipmentId AND PV.Equipment.DomainId = @DomainId
WHERE
    PV.EquipmentMaintenanceSupply.DomainId = @DomainId
    AND PV.EquipmentMaintenanceSupply.OtherSupplyId IN ( SELECT Id FROM @SupplyIds )
    AND PV.EquipmentMaintenance.EquipmentMaintenanceStatusId = @StatusId
    AND PV.Equipment.FarmGroupId = @FarmGroupId;
;";

            // Repartition shares of equipment between farms of the farm group for every loaded
            // harvest year, used to weight each maintenance's quantity.
            EquipmentRepartitionLoader erLoader = new EquipmentRepartitionLoader(BR, Connect);
            EquipmentRepartitions er = erLoader.Load(Farm.FarmGroupId, HarvestYears.HarvestYearIds().ToList(), null);

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(sql))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                command.SetParam("@FarmGroupId", Farm.FarmGroupId);

                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplies.Select(item => item.Id)));
                // The status filter value is the Planned enum's string value parsed as an integer.
                command.SetParam("@StatusId", int.Parse(Lanlavik.PV.Common.EnumHelperPV.StringValueOf(Status.Planned), CultureInfo.CurrentCulture));

                using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = command.ExecuteReader())
                    while (dataReader.Read())
                    {
                        Guid equipmentId = dataReader.GetValue<Guid>("EquipmentId");
                        Guid harvestYearId = dataReader.GetValue<Guid>("HarvestYearId");

                        decimal total = 0.0m;

                        // Adds up the managed farms' shares of this equipment for the
                        // maintenance's harvest year.
                        foreach (Guid farmId in Farm.ManagedFarmsIds())
                        {
                            total += er.Get(farmId, equipmentId, harvestYearId).Value;
                        }

                        // A maintenance with a zero total share produces no output; for example,
                        // shares of 0.25 and 0.5 with a quantity of 8 give an output of 0.75 × 8 =
                        // 6.
                        if (total != 0)
                        {
                            // Each maintenance line becomes its own output; these are not merged
                            // by key.
                            Output output = new Output
                            {
                                Supply = Supplies.Get(dataReader.GetValue<Guid>("SupplyId")),
                                ItemKind = ItemKind.MaintenanceOutput,
                                Quantity = total * dataReader.GetValue<decimal>("Quantity", decimal.Zero),
                                Date = dataReader.GetValue<DateTime>("Date"),
                                HarvestYear = HarvestYears.Get(dataReader.GetValue<Guid>("HarvestYearId"))
                            };
                            outputList.Add(output);
                        }
                    }
                if (BR.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Adds one picking input per harvest invoice and supply for the managed farms, folding all
        /// matching destination lines into it.
        /// </summary>
        private void LoadPicking(IEnumerable<Supply> supplies, List<Input> inputs)
        {
            // The ORDER BY on invoice and supply keeps rows of the same pair adjacent, which the
            // merge loop below needs.
            const string sql = @"
SELECT 
    HI.Id,
    HI.Date,
    HI.HarvestYearId,
    HILD.SupplyId,
    HILD.Quantity,
    HIL.Price
FROM PV.HarvestInvoice HI
    INNER JOIN PV.HarvestInvoiceLine HIL ON HI.DomainId = HIL.DomainId AND HI.Id = HIL.HarvestInvoiceId
        INNER JOIN PV.HarvestInvoiceLineDestination HILD ON HILD.DomainId = HIL.DomainId AND HILD.HarvestInvoiceLineId = HIL.Id
WHERE HILD.DomainId = @DomainId
    AND HILD.FarmId IN (SELECT Id FROM @FarmIds)
    AND HILD.SupplyId IN (SELECT Id FROM @SupplyIds)
ORDER BY HI.Id, HILD.SupplyId";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(sql))
            {
                // The domain parameter comes from CreateDomainIdParameter here rather than
                // SetParam with the current domain id.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", Farm.ManagedFarmsIds()));

                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplies.Select(item => item.Id)));
                using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = command.ExecuteReader())
                {
                    // The input currently being filled; a new one starts whenever the invoice or
                    // supply differs from the previous row.
                    Input input = null;

                    while (dataReader.Read())
                    {
                        Guid supplyId = dataReader.GetValue<Guid>("SupplyId");
                        Guid supplyEntryId = dataReader.GetValue<Guid>("Id");
                        // Only consecutive rows are compared, so without the ORDER BY, rows of one
                        // pair split by another row would yield two separate inputs.
                        if (input == null
                            || input.SupplyEntryId != supplyEntryId
                            || input.Supply.Id != supplyId)
                        {
                            input = new Input();
                            input.SupplyEntryId = supplyEntryId;
                            input.HarvestYear = HarvestYears.Get(dataReader.GetValue<Guid>("HarvestYearId"));
                            input.Supply = Supplies.Get(supplyId);
                            input.Date = dataReader.GetValue<DateTime>("Date");
                            input.ItemKind = ItemKind.Picking;
                            inputs.Add(input);
                        }
                        decimal price = dataReader.GetValue<decimal>("Price", decimal.Zero);
                        decimal quantity = dataReader.GetValue<decimal>("Quantity", decimal.Zero);
                        // Each destination line is folded in as a quantity-weighted price through
                        // AddQty.
                        AddQty(input, quantity, price);
                    }
                }
                if (BR.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Charge les entrées et sorties de produit venant des actions.
        /// </summary>
        /// <param name="supplies">Liste des produits.</param>
        /// <param name="outputList"></param>
        private void LoadActions(HashSet<Supply> supplies, List<Output> outputList)
        {
            // Nothing to query when no supply has inputs.
            if (supplies.Count == 0)
                return;

            const string sql = @"SELECT 
    PV.ActionSupport_Supply.SupplyId as SupplyId,
    PV.Action.HarvestYearId as HarvestYearId,
    PV.Action.EndingDate as EndingDate,
    PV.ActionSupport_Supply.Quantity as Quantity
FROM
    PV.ActionSupport_Supply
INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport_Supply.ActionId" + "\r\n" +
"     AND PV.Action.DomainId = PV.ActionSupport_Supply.DomainId" + "\r\n" +
@"INNER JOIN PV.Support ON PV.Support.Id = PV.ActionSupport_Supply.SupportId 
    AND PV.Support.DomainId = PV.ActionSupport_Supply.DomainId
INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.Support.Id 
    AND PV.Plot.DomainId = PV.Support.DomainId
WHERE
    PV.ActionSupport_Supply.DomainId = @DomainId
    AND PV.ActionSupport_Supply.SupplyId IN (SELECT Id FROM @SupplyIds)
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)
;";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            using (Lanlavik.Data.SqlClient.DataAccessCommand command = session.CreateSqlCommand(sql))
            {
                command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", Farm.ManagedFarmsIds()));
                // Filters actions on status id 1.
                command.SetParam("@ActionStatusId", 1);

                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplies.Select(item => item.Id)));
                using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = command.ExecuteReader())
                    while (dataReader.Read())
                    {
                        // One output per action line, dated by the action's ending date, with no
                        // merging by key.
                        Output output = new Output();
                        outputList.Add(output);
                        output.Supply = Supplies.Get(dataReader.GetValue<Guid>("SupplyId"));
                        output.ItemKind = ItemKind.ActionOutput;
                        output.Quantity = dataReader.GetValue<decimal>("Quantity", decimal.Zero);
                        output.Date = dataReader.GetValue<DateTime>("EndingDate");
                        output.HarvestYear = HarvestYears.Get(dataReader.GetValue<Guid>("HarvestYearId"));
                    }
                if (BR.IsSuccess)
                    session.Complete();

            }
        }
    }
}

/*
 * Converts between the stored harvest invoice, whose lines each point at one harvest movement, and
 * the editable view model, which groups those lines by harvest or keeps them as delivery lines.
 * CreateHarvestInvoiceV reads lines into the view model, building per harvest a MovementStock for
 * every plot-of-farm movement via CreateMovementStocks and filling the ones the invoice uses.
 * CreateHarvestInvoice goes the other way and drops zero-quantity rows. Quantities are divided by
 * the unit conversion on the way in and multiplied by it on the way out, prices the reverse.
 * AddMissingCharacteristics fills null characteristics with one service call per batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public partial class InputHarvestInvoiceModule : PVModule<HarvestInvoiceV, HarvestInvoiceVView>
    {
        #region Conversions

        /// <summary>
        /// Builds the view model from a stored invoice. Sales, purchase and credit-note invoices
        /// fill StockHarvestInvoiceLines; delivery notes fill DeliveryHarvestInvoiceLines; any
        /// other kind returns both lists empty.
        /// </summary>
        private HarvestInvoiceV CreateHarvestInvoiceV(HarvestInvoice invoice)
        {
            var src = new HarvestInvoiceV();

            src.Id                            = invoice.Id;
            src.Description                   = invoice.Description;
            src.StockHarvestInvoiceLines      = new List<StockHarvestInvoiceLine>();
            src.DeliveryHarvestInvoiceLines   = new List<DeliveryHarvestInvoiceLine>();

            var harvestMvtDataProvider     = InstanceFor(LookupHarvestMovementDataProvider.Description);
            var unitsDataProvider          = InstanceFor(LookupUnitDataProvider.ApplicationDescription);

            if (invoice.Description.HarvestInvoiceKindId == HarvestInvoiceKind.SalesInvoice ||
                invoice.Description.HarvestInvoiceKindId == HarvestInvoiceKind.PurchasesInvoice ||
                invoice.Description.HarvestInvoiceKindId == HarvestInvoiceKind.CreditNote)
            {
                var harvestsDataProvider       = InstanceFor(LookupHarvestDataProvider.Description);

                // Maps each line's movement id to its lookup movement with one GetEntity call per
                // line; ToDictionary throws ArgumentException if two lines share a movement id.
                var harvestMvtIndex            = invoice.Lines.ToDictionary(item => item.HarvestMovementId, item => harvestMvtDataProvider.GetEntity(item.HarvestMovementId));
                TraceCreateHarvestInvoiceV1(harvestMvtIndex, invoice);

                // Lines are grouped by the harvest their movement belongs to, so each harvest
                // becomes one StockHarvestInvoiceLine.
                var harvestInvoiceLines = from item in invoice.Lines group item by harvestMvtIndex[item.HarvestMovementId].HarvestId;
                foreach (var harvestLines in harvestInvoiceLines)
                {
                    var harvestId      = harvestLines.Key;
                    var harvest        = harvestsDataProvider.GetEntity(harvestId);
                    var unit           = unitsDataProvider.GetEntity(harvest.UnitId);

                    var stockHrvstInvLn = new StockHarvestInvoiceLine();
                    stockHrvstInvLn.HarvestId = harvestId;

                    // Starts from every plot-of-farm movement of this harvest for the invoice's
                    // year and farm, each at zero quantity, so the user also sees movements the
                    // invoice does not use yet.
                    stockHrvstInvLn.Movements = CreateMovementStocks(harvestId, invoice.Description.HarvestYearId, invoice.Description.FarmId);

                    var mvtsStockIdx   = stockHrvstInvLn.Movements.ToDictionary(item => item.MovementId);
                    foreach (var srcLine in harvestLines)
                    {
                        // The indexer on the next line throws KeyNotFoundException when the line's
                        // movement is not among the loaded movements, so the trace event is
                        // recorded first.
                        TraceCreateHarvestInvoiceV2(invoice, harvestMvtIndex, mvtsStockIdx, srcLine);

                        var mvtStock           = mvtsStockIdx[srcLine.HarvestMovementId];
                        // Replaces the Guid generated in CreateMovementStocks with the stored line
                        // id, which CreateHarvestInvoice writes back as the line id.
                        mvtStock.Id            = srcLine.Id;

                        // Quantity is divided and price multiplied by unit.Conversion, and a zero
                        // Conversion throws DivideByZeroException. Example: Conversion 1000,
                        // stored quantity 5000 and price 0.002 give 5 and 2. The total stays 10.
                        var conversion         = 1.0m / unit.Conversion;
                        mvtStock.Quantity      = srcLine.Quantity.GetValueOrDefault()     * conversion;
                        mvtStock.UnitPrice     = srcLine.Price.GetValueOrDefault()        / conversion;

                        mvtStock.Characteristics          = srcLine.Characteristics;

                        // Destination on the MovementStock is never null here because
                        // CreateMovementStocks always creates one; only the stored line's
                        // destination can be missing.
                        if (srcLine.Destination != null)
                        {
                            var unitStock                    = unitsDataProvider.GetEntity(srcLine.Destination.UnitId);
                            mvtStock.Destination.SupplyId    = srcLine.Destination.SupplyId;
                            // The destination quantity uses the destination's own unit, not the
                            // harvest's unit; CreateHarvestInvoice multiplies it back.
                            mvtStock.Destination.Quantity    = srcLine.Destination.Quantity.GetValueOrDefault()   / unitStock.Conversion;
                            mvtStock.Destination.UnitId      = srcLine.Destination.UnitId;
                            mvtStock.Destination.FarmId      = srcLine.Destination.FarmId;
                        }
                    }

                    // Drops movements the invoice does not use (still zero) that have no remaining
                    // quantity left to invoice; each such row costs one more GetEntity call.
                    stockHrvstInvLn.Movements.RemoveAll(item => item.Quantity == 0 && harvestMvtDataProvider.GetEntity(item.MovementId).RemainingQuantity <= 0);
                    src.StockHarvestInvoiceLines.Add(stockHrvstInvLn);
                }
            }

            // Delivery lines map one to one, and their unit comes from the movement's unit rather
            // than from a harvest.
            if (invoice.Description.HarvestInvoiceKindId == HarvestInvoiceKind.DeliveryNote)
            {
                foreach (var srcLine in invoice.Lines)
                {
                    var dstLine = new DeliveryHarvestInvoiceLine();

                    dstLine.HarvestMovementId = srcLine.HarvestMovementId;
                    dstLine.Id                = srcLine.Id;

                    var harvestMvt         = harvestMvtDataProvider.GetEntity(srcLine.HarvestMovementId);
                    var unit               = unitsDataProvider.GetEntity(harvestMvt.UnitId);
                    // Same scaling as the stock lines: Conversion 1000 turns quantity 5000 at
                    // 0.002 into 5 at 2.
                    var conversion         = 1.0m / unit.Conversion;
                    dstLine.Quantity       = srcLine.Quantity.GetValueOrDefault()     * conversion;
                    dstLine.UnitPrice      = srcLine.Price.GetValueOrDefault()        / conversion;

                    dstLine.Characteristics          = srcLine.Characteristics;

                    src.DeliveryHarvestInvoiceLines.Add(dstLine);
                }
            }

            return src;
        }

        /// <summary>
        /// Records the invoice, the line and both indexes as JSON when the line's movement has no
        /// MovementStock, giving the failing key as its own property.
        /// </summary>
        private static void TraceCreateHarvestInvoiceV2(HarvestInvoice invoice, Dictionary<Guid, LookupHarvestMovement> harvestMvtIndex, Dictionary<Guid, MovementStock> mvtsStockIdx, HarvestInvoiceLine srcLine)
        {
            if (!mvtsStockIdx.ContainsKey(srcLine.HarvestMovementId))
            {
                //trace
                var tp = new TraceEventParameters();
                tp.SetProperty("mvtsStockIdx", JSONHelper.SerializeToString(mvtsStockIdx));
                tp.SetProperty("srcLine", JSONHelper.SerializeToString(srcLine));
                tp.SetProperty("harvestMvtIndex", JSONHelper.SerializeToString(harvestMvtIndex));
                tp.SetProperty("invoice", JSONHelper.SerializeToString(invoice));
                tp.SetProperty("unknowKey", srcLine.HarvestMovementId.ToString());
                Trace.TrackEvent(nameof(CreateHarvestInvoiceV) + "_mvtsStockIdx", tp);
            }
        }

        /// <summary>
        /// Records a trace event with both inputs and the list of unmatched movement ids when any
        /// invoice line's movement id is missing from the index.
        /// </summary>
        private static void TraceCreateHarvestInvoiceV1(Dictionary<Guid, LookupHarvestMovement> harvestMvtIndex, HarvestInvoice invoice)
        {
            //si on a un mauvais index
            if (invoice.Lines.Any(item => !harvestMvtIndex.ContainsKey(item.HarvestMovementId)))
            {
                //trace
                var tp = new TraceEventParameters();
                tp.SetProperty("harvestMvtIndex", JSONHelper.SerializeToString(harvestMvtIndex));
                tp.SetProperty("invoice", JSONHelper.SerializeToString(invoice));
                tp.SetProperty("unknowKeys", JSONHelper.SerializeToString(invoice.Lines.Where(item => !harvestMvtIndex.ContainsKey(item.HarvestMovementId)).Select(item => item.HarvestMovementId)));
                Trace.TrackEvent(nameof(CreateHarvestInvoiceV) + "_harvestMvtIndex", tp);
            }
        }

        /// <summary>
        /// Rebuilds the stored invoice from the view model. The invoice kind is not checked, so
        /// lines from both lists are written, each with the id it carries.
        /// </summary>
        private HarvestInvoice CreateHarvestInvoice(HarvestInvoiceV src)
        {
            var harvestMvtDataProvider = InstanceFor(LookupHarvestMovementDataProvider.Description);
            var harvestsDataProvider = InstanceFor(LookupHarvestDataProvider.Description);
            var unitsDataProvider = InstanceFor(LookupUnitDataProvider.ApplicationDescription);

            var invoice = new HarvestInvoice() { Id = src.Id, Description = src.Description };

            invoice.Lines = new HarvestInvoiceLineCollection();

            foreach (var harvestLine in src.StockHarvestInvoiceLines)
            {
                var harvest = harvestsDataProvider.GetEntity(harvestLine.HarvestId);
                var unit = unitsDataProvider.GetEntity(harvest.UnitId);

                foreach (MovementStock mvmtStock in harvestLine.Movements)
                {
                    // Zero-quantity rows are the unused placeholders from CreateMovementStocks, so
                    // they never become stored lines.
                    if (mvmtStock.Quantity == 0) continue;
                    var line = new HarvestInvoiceLine();

                    line.Id = mvmtStock.Id;
                    line.HarvestMovementId = mvmtStock.MovementId;

                    // Reverses the read scaling: quantity 5 times Conversion 1000 gives 5000,
                    // price 2 divided by 1000 gives 0.002.
                    var conversion = 1.0m / unit.Conversion;
                    line.Quantity = mvmtStock.Quantity / conversion;
                    line.Price = mvmtStock.UnitPrice * conversion;

                    line.Characteristics = mvmtStock.Characteristics;

                    // A destination is stored only when a supply is chosen; UnitId.Value then
                    // throws InvalidOperationException if the unit was left empty.
                    if (mvmtStock.Destination != null)
                        if (mvmtStock.Destination.SupplyId.HasValue)
                        {
                            var unitStock = unitsDataProvider.GetEntity(mvmtStock.Destination.UnitId.Value);
                            var conversionStock = unitStock.Conversion;

                            line.Destination = new HarvestInvoiceLineDestination();
                            line.Destination.SupplyId = mvmtStock.Destination.SupplyId.Value;
                            line.Destination.FarmId = mvmtStock.Destination.FarmId;

                            // Multiplies by the destination unit's conversion, the inverse of the
                            // division done on read.
                            line.Destination.Quantity = mvmtStock.Destination.Quantity * conversionStock;
                            line.Destination.UnitId = mvmtStock.Destination.UnitId.Value;
                        }

                    invoice.Lines.Add(line);
                }
            }

            // Delivery lines with zero quantity are skipped like stock rows, and the unit again
            // comes from the line's movement.
            foreach (DeliveryHarvestInvoiceLine stockLine in src.DeliveryHarvestInvoiceLines)
            {
                if (stockLine.Quantity == 0) continue;
                var harvestMvt = harvestMvtDataProvider.GetEntity(stockLine.HarvestMovementId);
                var unit = unitsDataProvider.GetEntity(harvestMvt.UnitId);

                var line = new HarvestInvoiceLine();

                line.Id = stockLine.Id;
                line.HarvestMovementId = stockLine.HarvestMovementId;

                var conversion = 1.0m / unit.Conversion;
                line.Quantity = stockLine.Quantity / conversion;
                line.Price = stockLine.UnitPrice * conversion;

                line.Characteristics = stockLine.Characteristics;

                invoice.Lines.Add(line);
            }

            return invoice;
        }

        /// <summary>
        /// Returns one zeroed MovementStock for each plot-of-farm movement of the harvest in the
        /// given year, filtered to the single farm.
        /// </summary>
        private List<MovementStock> CreateMovementStocks(Guid harvestId, Guid harvestYearId, Guid farmId)
        {
            var filter = new LookupHarvestMovementFilter()
            {
                HarvestId = harvestId,
                HarvestYearId = harvestYearId,
                FarmIds = farmId.Yield().ToList(),
                HarvestDestinationKind = HarvestDestinationKind.PlotOfFarm
            };
            var dataProvider = InstanceFor(LookupHarvestMovementDataProvider.Description);

            var harvestMvts = dataProvider.GetEntities(filter).Value.ToList();

            var mvtStocks = new List<MovementStock>();

            foreach (var harvestMvt in harvestMvts)
            {
                var stock = new MovementStock();
                // Gets a fresh Guid here; CreateHarvestInvoiceV overwrites it with the stored line
                // id when the invoice uses this movement.
                stock.Id = Guid.NewGuid();
                stock.MovementId = harvestMvt.Id;
                stock.PlotName = harvestMvt.PlotName;
                stock.Quantity = 0;
                stock.UnitPrice = 0;

                // An empty destination is always attached so callers can assign its fields without
                // a null check.
                stock.Destination = new MovementStockDestination();

                mvtStocks.Add(stock);
            }
            return mvtStocks;
        }
        #endregion
        /// <summary>
        /// Collects the movement ids of every stock and delivery row with null characteristics
        /// across all invoices, loads them in one service call and assigns them by movement id.
        /// </summary>
        private void AddMissingCharacteristics(IList<HarvestInvoiceV> invoices)
        {
            var harvestMvtIndex = new HashSet<Guid>();

            // The HashSet removes duplicates, so a movement shared by several rows or invoices is
            // requested once.
            foreach (var mvt in invoices.SelectMany(item => item.StockHarvestInvoiceLines).SelectMany(item => item.Movements).Where(item => item.Characteristics == null)) harvestMvtIndex.Add(mvt.MovementId);
            foreach (var mvt in invoices.SelectMany(item => item.DeliveryHarvestInvoiceLines).Where(item => item.Characteristics == null)) harvestMvtIndex.Add(mvt.HarvestMovementId);

            // Nothing is missing, so the service is not called.
            if (harvestMvtIndex.Count == 0) return;

            var serviceProvider = ServiceProviderHelper<IInputHarvestInvoiceService>.Instance;
            var charas = serviceProvider.LoadCharacteristicsFromMovements(harvestMvtIndex.ToList());
            CheckBusinessResult(charas);

            // The same null filter is applied again, so rows that already had characteristics keep
            // them.
            foreach (var mvt in invoices.SelectMany(item => item.StockHarvestInvoiceLines).SelectMany(item => item.Movements).Where(item => item.Characteristics == null)) mvt.Characteristics = charas.Value[mvt.MovementId];
            foreach (var mvt in invoices.SelectMany(item => item.DeliveryHarvestInvoiceLines).Where(item => item.Characteristics == null)) mvt.Characteristics = charas.Value[mvt.HarvestMovementId];
        }

        /// <summary>
        /// Same fill as the invoice overload, for a flat list of movement rows.
        /// </summary>
        private void AddMissingCharacteristics(IList<MovementStock> mvtStocks)
        {
            var harvestMvtIndex = new HashSet<Guid>(mvtStocks.Where(item => item.Characteristics == null).Select(item => item.MovementId));

            if (harvestMvtIndex.Count == 0) return;

            var serviceProvider = ServiceProviderHelper<IInputHarvestInvoiceService>.Instance;
            var charas = serviceProvider.LoadCharacteristicsFromMovements(harvestMvtIndex.ToList());
            CheckBusinessResult(charas);

            foreach (var mvtStock in mvtStocks.Where(item => item.Characteristics == null)) mvtStock.Characteristics = charas.Value[mvtStock.MovementId];
        }
    }
}

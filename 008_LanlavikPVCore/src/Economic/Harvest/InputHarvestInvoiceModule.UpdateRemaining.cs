/*
 * Part of a harvest invoice module: it keeps a save-history record type, two lookup command
 * properties and the logic that recomputes the remaining quantity of harvest movements after
 * invoiced quantities change. UpdateRemaining takes pairs of movement id and quantity change,
 * scales each change by the conversion factor of either the harvest's unit or the movement's unit,
 * and subtracts it from the movement's current remaining quantity. All results go back to the
 * movement provider in one batch, and the whole step is skipped while _skipUpdateRemaining is set.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Economic.Harvest {

    public partial class InputHarvestInvoiceModule : PVModule<InputHarvestInvoice.HarvestInvoiceV, InputHarvestInvoice.HarvestInvoiceVView> {
        /// <summary>
        /// Holds the ids added, updated and deleted by one save, stamped in UTC when built; the
        /// lists are kept by reference, so later changes to the caller's lists show through.
        /// </summary>
        public class SaveHistoryRec {
            public DateTime Timestamp { get; private set; }
            public IReadOnlyList<Guid> Added { get; private set; }
            public IReadOnlyList<Guid> Updated { get; private set; }
            public IReadOnlyList<Guid> Deleted { get; private set; }
            public SaveHistoryRec(List<Guid> added, List<Guid> updated, List<Guid> deleted) {
                Timestamp = DateTime.UtcNow;
                Added = added;
                Updated = updated;
                Deleted = deleted;
            }
        }
        /// <summary>
        /// Binds the ShowDeliveryLookupCommand name to its execute handler.
        /// </summary>
        public static readonly ViewCommandProperty<InputHarvestInvoiceModule> ShowDeliveryLookupCommandProperty =
          new ViewCommandProperty<InputHarvestInvoiceModule>(
          nameof(ShowDeliveryLookupCommand),
          ShowDeliveryLookupCommand_Execute);

        public static readonly ViewCommandProperty<InputHarvestInvoiceModule> ShowStockLookupCommandProperty =
          new ViewCommandProperty<InputHarvestInvoiceModule>(
          nameof(ShowStockLookupCommand),
          ShowStockLookupCommand_Execute);

        /// <summary>
        /// Chooses whether the conversion factor comes from the harvest's unit or the movement's
        /// unit.
        /// </summary>
        private enum Units {
            Harvest = 0,
            Movement = 1
        }

        private void UpdateRemaining(
          IEnumerable<Tuple<Guid, decimal>> invoicedQtyChanges, Units unit) {
            if (_skipUpdateRemaining) return;

            var harvestProvider = InstanceFor<LookupHarvestDataProvider>(
              LookupHarvestDataProvider.Description);
            var unitProvider = InstanceFor<LookupUnitDataProvider>(
              LookupUnitDataProvider.ApplicationDescription);
            var harvestMvtProvider = InstanceFor<LookupHarvestMovementDataProvider>(
              LookupHarvestMovementDataProvider.Description);

            var updatedRemainingQty = new List<Tuple<Guid, decimal>>();
            foreach (var item in invoicedQtyChanges) {
                // Pairs with an empty id are dropped and get no entry in the batch.
                if (item.Item1 == Guid.Empty) continue;

                var harvestMvt = harvestMvtProvider.GetEntity(item.Item1);
                // The harvest is fetched for every pair, even when the Movement unit is chosen.
                var harvest = harvestProvider.GetEntity(harvestMvt.HarvestId);
                decimal newValue;
                switch (unit) {
                    case Units.Harvest:
                        var harvestUnit = unitProvider.GetEntity(harvest.UnitId);
                        // Example: a change of 10 with a conversion of 1000 gives 10000.
                        newValue = item.Item2 * harvestUnit.Conversion;
                        break;
                    case Units.Movement:
                        var movementUnit = unitProvider.GetEntity(harvestMvt.UnitId);
                        newValue = item.Item2 * movementUnit.Conversion;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(unit));
                }
                // Example: remaining 50000 minus 10000 gives 40000; a negative change raises the
                // remaining quantity.
                newValue = harvestMvt.RemainingQuantity - newValue;
                updatedRemainingQty.Add(new Tuple<Guid, decimal>(item.Item1, newValue));
            }
            // This call runs even when every pair was skipped, so the list can be empty.
            harvestMvtProvider.SetRemainingQty(updatedRemainingQty);
        }
    }

    public class OpenParams {
        public Guid HarvestId { get; set; }

        public DefaultFilterSettings Filter { get; set; }
    }
}

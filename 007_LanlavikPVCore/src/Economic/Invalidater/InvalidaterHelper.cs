/*
 * Null-tolerant accessors that pull identifiers and dates out of actions, supply entries,
 * equipment maintenances and transfer invoices, so callers need no null checks of their own. Each
 * method checks its source, and the nested description or collection where it uses one, and
 * otherwise returns a fallback: Guid.Empty, null, DateTime.MinValue or an empty sequence. The
 * methods share no state and can be called in any order. Results built with Select or Where are
 * lazy LINQ queries over the live collection, while the HashSet results are copied and
 * deduplicated when the method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;

namespace Lanlavik.PV.Core.Economic.Invalidater
{
    public static class InvalidaterHelper
    {
        /// <summary>
        /// A null action and a null description both give Guid.Empty, so to the caller they look
        /// the same as a stored empty year id.
        /// </summary>
        public static Guid GetHarvestYearId(Common.Action.Action action)
        {
            if (action != null && action.ActionDescription != null)
            {
                return action.ActionDescription.HarvestYearId;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Returns null rather than a placeholder date when the action or its description is
        /// missing.
        /// </summary>
        public static DateTime? GetEndingDate(Common.Action.Action action)
        {
            if (action != null && action.ActionDescription != null)
            {
                return action.ActionDescription.EndingDate;
            }

            return null;
        }

        /// <summary>
        /// Plot ids are neither deduplicated nor filtered for Guid.Empty, unlike GetSupportsIds and
        /// GetHarvestIds. The Select is deferred, so changes made to ActionPlots later show up when
        /// the result is enumerated.
        /// </summary>
        public static IEnumerable<Guid> GetPlotIds(Common.Action.Action action)
        {
            if (action != null && !EnumerableHelper.IsNullOrEmpty(action.ActionPlots))
            {
                return action.ActionPlots.Select(plot => plot.PlotId);
            }

            return Enumerable.Empty<Guid>();
        }

        /// <summary>
        /// Takes the collection itself rather than an action; equipment lines whose ProdFactId is
        /// Guid.Empty are kept in the result.
        /// </summary>
        public static IEnumerable<Guid> GetEquipmentIds(ActionEquipmentCollection actionEquipments)
        {
            if (actionEquipments != null)
            {
                return actionEquipments.Select(equipment => equipment.ProdFactId);
            }

            return Enumerable.Empty<Guid>();
        }

        public static IEnumerable<Guid> GetThirdIds(ActionThirdCollection actionThirds)
        {
            if (actionThirds != null)
            {
                return actionThirds.Select(third => third.ProdFactId);
            }

            return Enumerable.Empty<Guid>();
        }

        public static IEnumerable<Guid> GetSupplyIds(Common.Action.Action action)
        {
            if (action != null && !EnumerableHelper.IsNullOrEmpty(action.ActionSupplies))
            {
                // Distinct collapses repeated ProdFactIds. For example, three supply lines on two
                // products give two ids. The query is lazy and runs again on each enumeration.
                return action.ActionSupplies.Select(actionSupply => actionSupply.ProdFactId).Distinct();
            }

            return Enumerable.Empty<Guid>();
        }

        public static IEnumerable<Guid> GetSupportsIds(ActionPlotCollection actionPlots)
        {
            if (actionPlots != null)
            {
                // Plot lines with SupportId equal to Guid.Empty are dropped. For example, one plot
                // with support A and one with no support give just A. Repeated support ids are not
                // removed.
                return actionPlots.Where(item => item.SupportId != Guid.Empty).Select(item2 => item2.SupportId);
            }

            return Enumerable.Empty<Guid>();
        }

        public static IEnumerable<Guid> GetHarvestIds(ActionHarvestCollection actionHarvests)
        {
            if (actionHarvests != null)
            {
                // Harvest lines with an empty ProdFactId are skipped; duplicates are kept.
                return actionHarvests.Where(item => item.ProdFactId != Guid.Empty).Select(item2 => item2.ProdFactId);
            }

            return Enumerable.Empty<Guid>();
        }

        /// <summary>
        /// Guid.Empty here stands for either a null entry or a null description.
        /// </summary>
        public static Guid GetFarmId(Common.Economic.Supply.SupplyEntry supplyEntry)
        {
            if (supplyEntry != null && supplyEntry.SupplyEntryDescription != null)
            {
                return supplyEntry.SupplyEntryDescription.FarmId;
            }

            return Guid.Empty;
        }

        public static DateTime? GetEntryDate(Common.Economic.Supply.SupplyEntry supplyEntry)
        {
            if (supplyEntry != null && supplyEntry.SupplyEntryDescription != null)
            {
                return supplyEntry.SupplyEntryDescription.EntryDate;
            }

            return null;
        }

        public static IEnumerable<Guid> GetSupplyIds(Common.Economic.Supply.SupplyEntry supplyEntry)
        {
            if (supplyEntry != null && !EnumerableHelper.IsNullOrEmpty(supplyEntry.ItemSupplyEntries))
            {
                // The HashSet removes duplicate SupplyIds and takes a snapshot of them, so later
                // edits to ItemSupplyEntries do not change the returned set.
                var ids = new HashSet<Guid>(supplyEntry.ItemSupplyEntries.Select(item => item.SupplyId));
                return ids;
            }

            return Enumerable.Empty<Guid>();
        }

        public static Guid GetHarvestYearId(Common.Economic.Supply.SupplyEntry supplyEntry)
        {
            if (supplyEntry != null && supplyEntry.SupplyEntryDescription != null)
            {
                return supplyEntry.SupplyEntryDescription.HarvestYearId;
            }

            return Guid.Empty;
        }

        public static Guid GetHarvestYearId(EquipmentMaintenance maintenance)
        {
            if (maintenance != null)
            {
                return maintenance.HarvestYearId;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// A missing maintenance gives DateTime.MinValue rather than null, because this return type
        /// is not nullable.
        /// </summary>
        public static DateTime GetStartingDate(EquipmentMaintenance maintenance)
        {
            if (maintenance != null)
            {
                return maintenance.StartingDate;
            }

            return DateTime.MinValue;
        }

        public static IEnumerable<Guid> GetSupplyIds(EquipmentMaintenance maintenance)
        {
            if (maintenance != null && !EnumerableHelper.IsNullOrEmpty(maintenance.Supplies))
            {
                // Entries sharing a SupplyId collapse to one id, as in the supply-entry overload.
                var ids = new HashSet<Guid>(maintenance.Supplies.Select(item => item.SupplyId));

                return ids;
            }
            else
            {
                return Enumerable.Empty<Guid>();
            }
        }

        public static IEnumerable<Guid> GetSupplyIds(TransferInvoice invoice)
        {
            if (invoice != null && EnumerableHelper.IsNotNullOrEmpty(invoice.TransferInvoiceItems))
            {
                // Invoice items on supplies A, A and B give the set {A, B}.
                var ids = new HashSet<Guid>(invoice.TransferInvoiceItems.Select(item => item.SupplyId));
                return ids;
            }

            return Enumerable.Empty<Guid>();
        }
    }
}

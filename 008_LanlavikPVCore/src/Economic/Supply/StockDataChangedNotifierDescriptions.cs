/*
 * Holds one lazily created, application-scoped ObjectDescription per stock-related UINotifier,
 * plus the HarvestMovementEventArgs payload used by two of them. Each public property checks its
 * private static field and creates the description with ObjectScope.Application only while that
 * field is still null. It then returns the cached instance, so repeated reads give every caller
 * the same object. The event-args classes declared with it (action, supply entry, maintenance,
 * transfer, harvest invoice, price kinds) are the payload types these descriptions are built on.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Economic.Supply
{
    /// <summary>
    /// classe définissant les descriptions des notifieurs de stock
    /// </summary>
    public static class StockDataChangedNotifierDescriptions
    {
        #region Constants, Static Variables

        /// <summary>
        /// description du notifieur permettant d'invalider le stock fonction du changement de stock 
        /// </summary>
        private static ObjectDescription<UINotifier<InvalidateActionStockEventArgs>> _invalidateStockDataChangedNotifierDescription;

        /// <summary>
        /// description du notifieur permettant d'invalider le stock fonction du changement de stock 
        /// </summary>
        private static ObjectDescription<UINotifier<InvalidateSupplyEntryStockEventArgs>> _invalidateSupplyEntryDataChangedNotifierDescription;

        /// <summary>
        /// Backs InvoicedMovementDescription. It is kept apart from the next field although both
        /// carry HarvestMovementEventArgs.
        /// </summary>
        private static ObjectDescription<UINotifier<HarvestMovementEventArgs>> _invoicedMovementDescription;

        private static ObjectDescription<UINotifier<HarvestMovementEventArgs>> _remainingMovementQuantitiesChangedDescription;

        /// <summary>
        /// Its payload carries a short identifier, while the supply price kind payload below
        /// carries an int.
        /// </summary>
        private static ObjectDescription<UINotifier<ChangeHarvestPriceKindEventArgs>> _harvestPriceKindDescription;

        private static ObjectDescription<UINotifier<ChangeSupplyPriceKindEventArgs>> _supplyPriceKindDescription;

        private static ObjectDescription<UINotifier<InvalidateMaintenanceStockEventArgs>> _maintenanceDescription;

        private static ObjectDescription<UINotifier<InvalidateTransferInvoiceEventArgs>> _transferInvoiceDescription;

        private static ObjectDescription<UINotifier<HarvestInvoiceEventArgs>> _harvestInvoiceChangedDescription;

        #endregion
        #region Properties

        /// <summary>
        /// accesseur a <see cref="_invalidateStockDataChangedNotifierDescription" />
        /// </summary>
        public static ObjectDescription<UINotifier<InvalidateActionStockEventArgs>> ActionDataNotifierChangedDescription
        {
            get
            {
                // Worked case: on the first read the field is null, so a new description is built
                // and stored. The second and later reads find it set and return that same
                // instance.
                _invalidateStockDataChangedNotifierDescription = _invalidateStockDataChangedNotifierDescription
                        ?? new ObjectDescription<UINotifier<InvalidateActionStockEventArgs>>(ObjectScope.Application);

                return _invalidateStockDataChangedNotifierDescription;
            }
        }

        /// <summary>
        /// accesseur a <see cref="_invalidateSupplyEntryDataChangedNotifierDescription" />
        /// </summary>
        public static ObjectDescription<UINotifier<InvalidateSupplyEntryStockEventArgs>> SupplyEntryDataNotifierChangedDescription
        {
            get
            {
                // The supply entry payload starts with SupplyIds empty but SupplyEntryIds null. A
                // publisher has to assign SupplyEntryIds before handlers can enumerate it.
                _invalidateSupplyEntryDataChangedNotifierDescription = _invalidateSupplyEntryDataChangedNotifierDescription
                        ?? new ObjectDescription<UINotifier<InvalidateSupplyEntryStockEventArgs>>(ObjectScope.Application);

                return _invalidateSupplyEntryDataChangedNotifierDescription;
            }
        }

        /// <summary>
        /// Shares its event type with RemainingMovementQuantitiesChangedDescription but has its own
        /// backing field, so the two are distinct description objects. Callers must pick by
        /// property, not by payload type.
        /// </summary>
        public static ObjectDescription<UINotifier<HarvestMovementEventArgs>> InvoicedMovementDescription
        {
            get
            {
                _invoicedMovementDescription = _invoicedMovementDescription
                        ?? new ObjectDescription<UINotifier<HarvestMovementEventArgs>>(ObjectScope.Application);

                return _invoicedMovementDescription;
            }
        }

        public static ObjectDescription<UINotifier<HarvestMovementEventArgs>> RemainingMovementQuantitiesChangedDescription
        {
            get
            {
                _remainingMovementQuantitiesChangedDescription = _remainingMovementQuantitiesChangedDescription
                        ?? new ObjectDescription<UINotifier<HarvestMovementEventArgs>>(ObjectScope.Application);

                return _remainingMovementQuantitiesChangedDescription;
            }
        }

        public static ObjectDescription<UINotifier<ChangeHarvestPriceKindEventArgs>> HarvestPriceKindDescription
        {
            get
            {
                _harvestPriceKindDescription = _harvestPriceKindDescription
                        ?? new ObjectDescription<UINotifier<ChangeHarvestPriceKindEventArgs>>(ObjectScope.Application);

                return _harvestPriceKindDescription;
            }
        }

        public static ObjectDescription<UINotifier<ChangeSupplyPriceKindEventArgs>> SupplyPriceKindDescription
        {
            get
            {
                _supplyPriceKindDescription = _supplyPriceKindDescription
                        ?? new ObjectDescription<UINotifier<ChangeSupplyPriceKindEventArgs>>(ObjectScope.Application);

                return _supplyPriceKindDescription;
            }
        }

        /// <summary>
        /// The maintenance payload's constructor fills both MaintenanceIds and SupplyIds with empty
        /// sets, so handlers can enumerate them without a null check.
        /// </summary>
        public static ObjectDescription<UINotifier<InvalidateMaintenanceStockEventArgs>> MaintenanceDescription
        {
            get
            {
                _maintenanceDescription = _maintenanceDescription
                                    ?? new ObjectDescription<UINotifier<InvalidateMaintenanceStockEventArgs>>(ObjectScope.Application);

                return _maintenanceDescription;
            }
        }

        /// <summary>
        /// The transfer payload likewise starts with an empty SupplyIds set.
        /// </summary>
        public static ObjectDescription<UINotifier<InvalidateTransferInvoiceEventArgs>> TransferInvoiceDescription
        {
            get
            {
                _transferInvoiceDescription = _transferInvoiceDescription
                                    ?? new ObjectDescription<UINotifier<InvalidateTransferInvoiceEventArgs>>(ObjectScope.Application);

                return _transferInvoiceDescription;
            }
        }

        /// <summary>
        /// HarvestInvoiceEventArgs has no parameterless constructor, so whoever raises through this
        /// description must pass both id sets. The constructor does not check them for null.
        /// </summary>
        public static ObjectDescription<UINotifier<HarvestInvoiceEventArgs>> HarvestInvoiceChangedDescription
        {
            get
            {
                _harvestInvoiceChangedDescription = _harvestInvoiceChangedDescription
                        ?? new ObjectDescription<UINotifier<HarvestInvoiceEventArgs>>(ObjectScope.Application);

                return _harvestInvoiceChangedDescription;
            }
        }
        #endregion
    }

    /// <summary>
    /// classe contenant l'information sur l'entrée production pour notifier le module de stock 
    /// </summary>
    public class HarvestMovementEventArgs : EventArgs
    {
        /// <summary>
        /// With a private setter only the constructor assigns this reference. Whoever holds the
        /// same set can still add or remove ids after the event is raised.
        /// </summary>
        public HashSet<Guid> HarvestMovementIds { get; private set; }

        public HarvestMovementEventArgs(HashSet<Guid> harvestMovementIds)
        {
            // Keeps the caller's set reference as given, so a null argument leaves the property
            // null.
            this.HarvestMovementIds = harvestMovementIds;
        }
    }
}

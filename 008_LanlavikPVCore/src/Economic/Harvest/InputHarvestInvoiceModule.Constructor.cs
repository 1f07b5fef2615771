/*
 * Sets up the input harvest invoice module for one form kind and converts quantities between
 * units. The constructor stores the kind, then attaches this module's handlers to lookup
 * initialization, default-value, save, delete, property-change and notifier events. Those handlers
 * live elsewhere in the class and run when the matching event fires. It also creates the tracking
 * sets and save history that those handlers share. ConvertQuantity rescales a quantity through
 * each unit's conversion factor read from the unit lookup provider.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public partial class InputHarvestInvoiceModule : PVModule<HarvestInvoiceV, HarvestInvoiceVView>
    {
        #region Variables
        /// <summary>
        /// The base options select item save mode and stable validation scope. All subscriptions
        /// are made here, so each one is attached once per module instance.
        /// </summary>
        public InputHarvestInvoiceModule(HarvestInvoiceFormKind kind)
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            FormKind = kind;

            // Each lookup's Initialize event is indexed by the view property it serves. The
            // handler runs when that lookup is prepared for that field, and the same lookup module
            // can serve several properties with different handlers.
            LookupExternalThirdModule.LookupEvents[HarvestInvoiceDescriptionView.ThirdIdProperty].Initialize += HarvestInvoiceDescription_ThirdId_Initialize;
            LookupFarmModule.LookupEvents[HarvestInvoiceDescriptionView.FarmIdProperty].Initialize += HarvestInvoiceDescription_FarmId_Initialize;
            LookupHarvestMovementModule.LookupEvents[DeliveryHarvestInvoiceLineView.HarvestMovementIdProperty].Initialize += DeliveryHarvestInvoiceLine_HarvestMovementId_Initialize;
            LookupHarvestStockedMovementModule.LookupEvents[StockHarvestInvoiceLineView.HarvestIdProperty].Initialize += StockHarvestInvoiceLine_HarvestId_Initialize;
            // This subscribes to SetDefaultValues on the shared HarvestInvoiceVViewInstance rather
            // than on a per-item object.
            HarvestInvoiceVView.HarvestInvoiceVViewInstance.SetDefaultValues += HarvestInvoiceVViewInstance_SetDefaultValues;
            LookupHarvestInvoiceKindModule.LookupEvents[HarvestInvoiceDescriptionView.HarvestInvoiceKindIdProperty].Initialize += HarvestInvoiceDescription_HarvestInvoiceKindId_Initialize;
            LookupSupplyModule.LookupEvents[StockHarvestInvoiceLineView.FirstSupplyIdProperty].Initialize += StockHarvestInvoiceLineView_FirstSupplyId_Initialize;
            LookupSupplyModule.LookupEvents[MovementStockDestinationView.SupplyIdProperty].Initialize += MovementStockDestinationView_SupplyId_Initialize;
            LookupUnitModule.LookupEvents[StockHarvestInvoiceLineView.UnitIdsProperty].Initialize += StockHarvestInvoiceLineView_UnitId_Initialize;
            LookupUnitModule.LookupEvents[MovementStockDestinationView.UnitIdProperty].Initialize += MovementStockDestinationView_UnitId_Initialize;
            LookupFarmModule.LookupEvents[StockHarvestInvoiceLineView.FirstDestinationFarmIdProperty].Initialize += StockHarvestInvoiceLineView_FirstDestinationFarmId_Initialize;
            LookupFarmModule.LookupEvents[MovementStockDestinationView.FarmIdProperty].Initialize += MovementStockDestinationView_FarmId_Initialize;

            ((UIModuleManager)Manager).SaveExecuted += Manager_SaveExecuted;
            ((UIModuleManager)Manager).AfterSaveExecuted += Manager_AfterSaveExecuted;

            // These events are raised on the module's current items, while the per-collection
            // delete events further down cover the delivery and stock line collections.
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            CurrentItemsProperty.PreviewDeleteItems += CurrentItemsProperty_PreviewDeleteItems;

            // Changed handlers are attached to view property descriptors, not to individual rows.
            // They fire for any row whose harvest, movement, quantity, unit price, supply or farm
            // value changes.
            StockHarvestInvoiceLineView.HarvestIdProperty.Changed += StockHarvestInvoiceLine_HarvestIdProperty_Changed;
            MovementStockView.QuantityProperty.Changed += MovementStock_Quantity_Changed;
            MovementStockView.UnitPriceProperty.Changed += MovementStock_UnitPrice_Changed;
            DeliveryHarvestInvoiceLineView.HarvestMovementIdProperty.Changed += DeliveryHarvestInvoiceLine_HarvestMovementId_Changed;
            DeliveryHarvestInvoiceLineView.QuantityProperty.Changed += DeliveryHarvestInvoiceLine_Quantity_Changed;
            DeliveryHarvestInvoiceLineView.UnitPriceProperty.Changed += DeliveryHarvestInvoiceLine_UnitPrice_Changed;
            MovementStockDestinationView.SupplyIdProperty.Changed += MovementStockDestination_SupplyIdProperty_Changed;
            MovementStockDestinationView.QuantityProperty.Changed += MovementStockDestination_Quantity_Changed;
            MovementStockDestinationView.FarmIdProperty.Changed += MovementStockDestination_FarmId_Changed;

            // Each line collection gets a PreviewDeleteItems handler, which is raised ahead of its
            // DeleteItems event.
            HarvestInvoiceVView.DeliveryHarvestInvoiceLinesProperty.PreviewDeleteItems += DeliveryHarvestInvoiceLines_PreviewDeleteItems;
            HarvestInvoiceVView.DeliveryHarvestInvoiceLinesProperty.DeleteItems += DeliveryHarvestInvoiceLines_DeleteItems;
            HarvestInvoiceVView.StockHarvestInvoiceLinesProperty.PreviewDeleteItems += StockHarvestInvoiceLines_PreviewDeleteItems;
            HarvestInvoiceVView.StockHarvestInvoiceLinesProperty.DeleteItems += StockHarvestInvoiceLines_DeleteItems;
            HarvestInvoiceVView.StockHarvestInvoiceLinesProperty.CurrentItemChange += StockHarvestInvoiceLinesProperty_CurrentItemChange;

            // InstanceFor resolves each notifier from its description, and the three handlers
            // react to external third footer, harvest action and remaining movement quantity
            // notifications.
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += InputHarvestInvoiceModule_Notified;
            InstanceFor<UINotifier<EventArgs>>(ActionHarvestChangedNotifierDescriptions.ActionHarvestDataChangedNotifierDescription).Notified += ActionHarvest_Notified;
            InstanceFor<UINotifier<HarvestMovementEventArgs>>(StockDataChangedNotifierDescriptions.RemainingMovementQuantitiesChangedDescription).Notified += RemainingMovementQuantitiesChanged_Notified;

            // The sets start empty for every new module. As HashSets, they hold each Guid once, so
            // adding an id that is already present has no effect.
            _usedHarvestMovementIds = new HashSet<Guid>();
            _updatedPickedSupplyIds = new HashSet<Guid>();
            SaveHistory = new List<SaveHistoryRec>();
        }

        #endregion

        /// <summary>
        /// Converts qte from srcUnitId to destUnitId by multiplying by the source unit's Conversion
        /// and dividing by the destination's. For example, qte 2, source Conversion 1000 and
        /// destination Conversion 1 gives 2000, and the reverse pair gives 0.002.
        /// </summary>
        public decimal ConvertQuantity(decimal qte, Guid srcUnitId, Guid destUnitId)
        {
            // When both ids are equal, the quantity is returned without any lookup, so no
            // conversion factor is read.
            if (srcUnitId == destUnitId)
                return qte;

            LookupUnit srcUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(srcUnitId);
            LookupUnit destUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(destUnitId);


            // Multiplying before dividing keeps decimal precision. A destination Conversion of
            // zero makes the division throw DivideByZeroException, and a very large product can
            // throw OverflowException.
            qte *= srcUnit.Conversion;
            qte /= destUnit.Conversion;

            return qte;
        }
    }
}

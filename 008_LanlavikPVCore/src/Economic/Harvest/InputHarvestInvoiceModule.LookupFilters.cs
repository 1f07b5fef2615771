/*
 * Fills the filter parameters of the harvest invoice editor's lookups (farm, unit, supply, invoice
 * kind and harvest movement) from the current invoice, its current line and that line's current
 * movement. Farm and supply lookups are narrowed to the farm group of the invoice's farm. Unit
 * lookups are narrowed to the unit kinds of the chosen product's stock and purchase units. Most
 * handlers end the same way: typed criteria switch to default loading with the criteria text, and
 * otherwise the current-value trigger preloads. Movement notifications invalidate cached remaining
 * quantities, and cancelling an edit clears the per-edit movement and supply tracking after
 * refreshing the remaining-quantity cache for every movement used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public partial class InputHarvestInvoiceModule : PVModule<HarvestInvoiceV, HarvestInvoiceVView>
    {
        #region Filters

        /// <summary>
        /// Reads CurrentItems.CurrentItem.Description with no null check, so an invoice must be
        /// current when this lookup opens; the farm list is limited to the group of the invoice's
        /// farm.
        /// </summary>
        private void MovementStockDestinationView_FarmId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            e.Params.FarmGroupIds = new List<Guid>();
            Guid farmId = CurrentItems.CurrentItem.Description.FarmId;
            LookupFarm lookupFarm = GetLookupFarm(farmId);
            e.Params.FarmGroupIds.Add(lookupFarm.FarmGroupId);

            // A non-empty DefaultFilter.FarmIds becomes the set of ids to load, e.g. {A, B} gives
            // IdsToLoad {A, B}; a null or empty list gives an empty set instead.
            if (DefaultFilter?.FarmIds != null && DefaultFilter.FarmIds.Any())
            {
                e.Params.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
            }
            else
            {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }

            // Typed criteria take precedence over the trigger: loading drops to default level, the
            // criteria text becomes the filter value and the extended selection count maximum is
            // cleared to null.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Defaults;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterExtendedSelectionCountMax = null;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Current)
            {
                e.Params.LoadingLevel = LoadingLevel.Preload;
            }
        }

        /// <summary>
        /// Unit kinds start at None and are widened only from the product on the current movement's
        /// destination; with no such product they stay None.
        /// </summary>
        private void MovementStockDestinationView_UnitId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            e.Params.UnitKinds = UnitKinds.None;
            e.Params.UnitUsageKinds = UnitUsageKinds.Harvest;
            e.Params.UnitVisibility = UnitVisibilityKind.Harvest;
            e.Params.HasFooterNotifier = true;

            //Les unités disponibles en fonction du produit
            if (CurrentItems.CurrentItem != null
                && CurrentItems.CurrentItem.StockHarvestInvoiceLines != null
                && CurrentItems.CurrentItem.StockHarvestInvoiceLines.CurrentItem != null
                && CurrentItems.CurrentItem.StockHarvestInvoiceLines.CurrentItem.Movements != null
                && CurrentItems.CurrentItem.StockHarvestInvoiceLines.CurrentItem.Movements.CurrentItem != null
                )
            {
                if (CurrentItems.CurrentItem.StockHarvestInvoiceLines.CurrentItem.Movements.CurrentItem.Destination.SupplyId.HasValue)
                {
                    LookupSupply lookupSupplyData = InstanceFor<LookupSupplyDataProvider>().GetEntity(CurrentItems.CurrentItem.StockHarvestInvoiceLines.CurrentItem.Movements.CurrentItem.Destination.SupplyId.Value);
                    if (lookupSupplyData != null)
                    {
                        // Kinds are combined as flags: the stock unit's kinds are assigned, then
                        // the purchase unit's kinds are OR'ed in, so kinds X and Y give X | Y.
                        LookupUnit unit = InstanceFor<LookupUnitDataProvider>().GetEntity(lookupSupplyData.UnitId);
                        if (unit != null)
                            e.Params.UnitKinds = unit.UnitKinds;
                        Guid? purchaseUnitId = lookupSupplyData.PurchaseUnitId;
                        // A purchase unit id that is null or Guid.Empty is skipped, leaving only
                        // the stock unit's kinds.
                        if (!GuidHelper.IsNullOrEmpty(purchaseUnitId))
                        {
                            LookupUnit purchaseUnit = InstanceFor<LookupUnitDataProvider>().GetEntity(purchaseUnitId.Value);
                            if (purchaseUnit != null)
                                e.Params.UnitKinds |= purchaseUnit.UnitKinds;
                        }
                    }
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Defaults;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterExtendedSelectionCountMax = null;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Current)
            {
                e.Params.LoadingLevel = LoadingLevel.Preload;
            }
        }

        /// <summary>
        /// Same unit narrowing as the movement destination lookup, but the product is taken from
        /// the first entry of the current line's SupplyIds.
        /// </summary>
        private void StockHarvestInvoiceLineView_UnitId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            e.Params.UnitKinds = UnitKinds.None;
            e.Params.UnitUsageKinds = UnitUsageKinds.Harvest;
            e.Params.UnitVisibility = UnitVisibilityKind.Harvest;
            e.Params.HasFooterNotifier = true;

            //Les unités disponibles en fonction du produit
            if (CurrentItems.CurrentItem?.StockHarvestInvoiceLines?.CurrentItem?.SupplyIds?.Count > 0)
            {
                // Only SupplyIds[0] is used; other supplies on the line do not affect the unit
                // kinds.
                var temp = InstanceFor<LookupSupplyDataProvider>().GetEntity(CurrentItems.CurrentItem.StockHarvestInvoiceLines.CurrentItem.SupplyIds[0]);
                if (temp != null)
                {
                    LookupUnit unit = InstanceFor<LookupUnitDataProvider>().GetEntity(temp.UnitId);
                    if (unit != null)
                        e.Params.UnitKinds = unit.UnitKinds;
                    Guid? purchaseUnitId = temp.PurchaseUnitId;
                    if (!GuidHelper.IsNullOrEmpty(purchaseUnitId))
                    {
                        LookupUnit purchaseUnit = InstanceFor<LookupUnitDataProvider>().GetEntity(purchaseUnitId.Value);
                        if (purchaseUnit != null)
                            e.Params.UnitKinds |= purchaseUnit.UnitKinds;
                    }
                }
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Defaults;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterExtendedSelectionCountMax = null;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Current)
            {
                e.Params.LoadingLevel = LoadingLevel.Preload;
            }
        }
        /// <summary>
        /// Same farm-group and default-farm restriction as the movement destination farm lookup,
        /// and it likewise needs a current invoice.
        /// </summary>
        private void StockHarvestInvoiceLineView_FirstDestinationFarmId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            Guid farmId = CurrentItems.CurrentItem.Description.FarmId;
            LookupFarm lookupFarm = GetLookupFarm(farmId);
            e.Params.FarmGroupIds = new List<Guid> { lookupFarm.FarmGroupId };

            if (DefaultFilter?.FarmIds != null && DefaultFilter.FarmIds.Any())
            {
                e.Params.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
            }
            else
            {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Defaults;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.FilterExtendedSelectionCountMax = null;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Current)
            {
                e.Params.LoadingLevel = LoadingLevel.Preload;
            }
        }

        /// <summary>
        /// Product lookup limited to non-hidden vegetal products, both as the categories to search
        /// and to display; the farm group filter applies only when an invoice is current.
        /// </summary>
        private void StockHarvestInvoiceLineView_FirstSupplyId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            e.Params.SupplyCategories = SupplyCategories.VegetalProducts;
            e.Params.SupplyCategoriesToDisplay = SupplyCategories.VegetalProducts;
            e.Params.DataKinds = DataKinds.NotHidden;
            if (CurrentItems.CurrentItem != null)
            {
                Guid farmId = CurrentItems.CurrentItem.Description.FarmId;
                LookupFarm lookupFarm = GetLookupFarm(farmId);
                e.Params.FarmGroupId = lookupFarm.FarmGroupId;
            }
            // Unlike the farm and unit lookups, the extended selection count maximum is left as it
            // is here.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Defaults;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Current)
            {
                e.Params.LoadingLevel = LoadingLevel.Preload;
            }
        }

        private void MovementStockDestinationView_SupplyId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            e.Params.SupplyCategories = SupplyCategories.VegetalProducts;
            e.Params.SupplyCategoriesToDisplay = SupplyCategories.VegetalProducts;
            e.Params.DataKinds = DataKinds.NotHidden;
            if (CurrentItems.CurrentItem != null)
            {
                Guid farmId = CurrentItems.CurrentItem.Description.FarmId;
                LookupFarm lookupFarm = GetLookupFarm(farmId);
                e.Params.FarmGroupId = lookupFarm.FarmGroupId;
                // Both the single farm group and the farm group list are set to the same group.
                e.Params.FarmGroupIds = new List<Guid> { lookupFarm.FarmGroupId };
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Defaults;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Current)
            {
                e.Params.LoadingLevel = LoadingLevel.Preload;
            }
        }

        #endregion

        #region Dynamic behavior

        /// <summary>
        /// The allowed invoice kinds come entirely from ComputeHarvestInvoiceKinds.
        /// </summary>
        private void HarvestInvoiceDescription_HarvestInvoiceKindId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestInvoiceKindParams> e)
        {
            e.Params.Kinds = ComputeHarvestInvoiceKinds();
        }

        #endregion

        private void RemainingMovementQuantitiesChanged_Notified(object sender, HarvestMovementEventArgs e)
        {
            // Scans every loaded invoice, every line and every movement; the query is lazy and
            // only runs inside the foreach, matching on the notified movement ids.
            IEnumerable<MovementStockView> movementsToUpdateRemainingQuantity = CurrentItems.SelectMany(item => item.StockHarvestInvoiceLines).SelectMany(item => item.Movements).Where(item => e.HarvestMovementIds.Contains(item.MovementId));
            foreach (MovementStockView movement in movementsToUpdateRemainingQuantity)
            {
                movement.InvalidateRemainingQuantity();
            }
        }
        /// <summary>
        /// On cancel, refreshes the remaining-quantity cache for harvest movements used during the
        /// edit, then clears the edit's tracking before the base cancel runs.
        /// </summary>
        protected override void CancelEditInternal()
        {
            if (_usedHarvestMovementIds.Count != 0)
            {
                // clean unique ids
                var harvestMovementIds = new HashSet<Guid>(_usedHarvestMovementIds.Where(id => id != Guid.Empty));

                //invalidate caches
                InstanceFor<LookupHarvestMovementDataProvider>().InvalidateRemainingQty(harvestMovementIds);
            }

            // Both tracking sets are cleared even when no movement was used, so the next edit
            // starts with none recorded.
            _usedHarvestMovementIds.Clear();

            _updatedPickedSupplyIds.Clear();
            base.CancelEditInternal();
        }

        private void StockHarvestInvoiceLine_HarvestId_Initialize(object sender, InitializeLookupModuleEventArgs<LookupHarvestStockedMovementFilter> e)
        {
            // With no current invoice the parameters are left untouched.
            if (CurrentItems.CurrentItem == null)
            {
                return;
            }

            HarvestInvoiceVView item = CurrentItems.CurrentItem;
            // The movements come from the invoice's harvest year and its single farm, wrapped into
            // a one-element list by Yield.
            e.Params.HarvestYearId = item.Description.HarvestYearId;
            e.Params.FarmIds = item.Description.FarmId.Yield().ToList();
            // These are reset on every call, so the remaining-quantity filter, hidden ids and
            // selection apply only for the current-value trigger below.
            e.Params.HaveRemainingQuantity = false;
            e.Params.ToHide = null;
            e.Params.SelectedKeys = null;
            e.Params.FilterValue = null;
            if (e.FilterParams != null)
            {
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }

            // For the current value: only movements with remaining quantity, hide the movements
            // already used by any line, and select the current line's movement.
            if (e.CurrentTrigger == InitializeTrigger.Current)
            {
                e.Params.HaveRemainingQuantity = true;
                // Lines with no movement yet (Guid.Empty) are left out of the hidden set.
                e.Params.ToHide = new HashSet<Guid>(item.StockHarvestInvoiceLines.Select(line => line.HarvestId).Where(id => id != Guid.Empty));
                e.Params.SelectedKeys = new HashSet<Guid>();
                if (item.StockHarvestInvoiceLines.CurrentItem != null && item.StockHarvestInvoiceLines.CurrentItem.HarvestId != Guid.Empty)
                {
                    e.Params.SelectedKeys.Add(item.StockHarvestInvoiceLines.CurrentItem.HarvestId);
                }

                // Movements on lines removed during this edit are selected unless a remaining line
                // still uses them, e.g. removing the line with movement H while no other line has
                // H adds H.
                foreach (StockHarvestInvoiceLine removedItem in HarvestInvoiceVView
                    .StockHarvestInvoiceLinesProperty
                    .GetRemovedItems(item.StockHarvestInvoiceLines)
                    .Where(line => !e.Params.ToHide.Contains(line.HarvestId)))
                {
                    e.Params.SelectedKeys.Add(removedItem.HarvestId);
                }
                // An empty selection is passed as null rather than as an empty set.
                if (e.Params.SelectedKeys.Count == 0)
                {
                    e.Params.SelectedKeys = null;
                }
            }
        }
    }
}

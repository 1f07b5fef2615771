/*
 * Equipment form logic for two child grids: the cost split of each equipment across farms for the
 * current harvest year (repartitions), and its maintenances. Both grids load lazily the first time
 * they become visible. The repartition grid loads its rows from IEquipmentRepartitionService, and
 * the maintenance grid warms lookup caches for the operations, supplies, labor, suppliers and
 * statuses that its rows refer to. Changes to percentages and to the current item feed
 * ComputeRepartitionFooter, which builds the two footer strings. The _isReloadingRepartitions flag
 * lets that footer code call LoadRepartitionData, which in turn calls the footer code, without
 * looping.
 */
namespace Lanlavik.PV.Core.Equipment
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.Equipment.InputEquipment;
    using Lanlavik.PV.Core.List.Operation;
    using Lanlavik.PV.Core.Supply;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Core.Third.ExternalThird;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    public partial class InputEquipmentModule : PVModule<Equipment, EquipmentView>
    {
        /// <summary>
        /// Deleting maintenance rows goes ahead only if the whole current equipment validates.
        /// Setting Handled cancels the delete, and a valid item is saved through the manager before
        /// the rows are removed.
        /// </summary>
        private void EquipmentMaintenancesProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<EquipmentMaintenanceView> e)
        {
            var isValidated = CurrentItems.CurrentItem.Validate(CultureInfo.CurrentCulture);
            e.Handled = !isValidated;
            if (isValidated)
            {
                Manager.SaveExecutedDefault(this);
            }
        }

        /// <summary>
        /// Only rows of the current harvest year are shown, so the grid and ComputeRepartition both
        /// work on the current year's rows.
        /// </summary>
        private void EquipmentRepartitionsProperty_PreviewFilter(object sender, PreviewFilterEventArgs<EquipmentRepartitionView> e)
        {
            e.Accept = e.EntityView.HarvestYearId == CurrentHarvestYearId;
        }

        /// <summary>
        /// Both footers depend on the selected equipment, so they are rebuilt whenever the
        /// selection moves.
        /// </summary>
        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<EquipmentView> e)
        {
            ComputeMaintenanceFooter();
            ComputeRepartitionFooter();
        }

        /// <summary>
        /// A non-null collection means the repartitions were already loaded for this equipment. An
        /// empty but non-null list also counts as loaded.
        /// </summary>
        private void EquipmentRepartitionsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<EquipmentView> e)
        {
            // Load only if there is no data yet.
            if (e.ParentView.Entity.EquipmentRepartitions is not null)
            {
                return;
            }

            // An equipment that is both being added and being modified is saved through the
            // manager before its child data is requested.
            if (e.ParentView.IsModifying && e.ParentView.IsAdding)
            {
                Manager.SaveExecutedDefault(this);
            }

            if (!_hasLoadedCachesForRepartitions)
            {
                InitRepartitionsCache();
            }

            // Lazy-load
            LoadRepartitionData([e.ParentView.Entity]);
        }

        /// <summary>
        /// Equipments with a non-empty CompanyId are left out of the service request. The response
        /// is keyed by equipment id, and each value replaces the repartition collection of the
        /// matching row in CurrentItems. Keys with no matching row are skipped.
        /// </summary>
        private void LoadRepartitionData(List<Equipment> entities)
        {
            var response = ServiceProviderHelper<IEquipmentRepartitionService>.Instance.Load(entities.Where(i=> i.CompanyId.IsNullOrEmpty()).ToList());

            // Update of each repartition
            foreach (var data in response)
            {
                var equipmentKey = data.Key;
                var repartitionView = CurrentItems.FirstOrDefault(i => i.Id == equipmentKey);
                if (repartitionView is null)
                {
                    continue;
                }

                // Pending edits on the old collection are cancelled before it is replaced, so no
                // open edit stays attached to a collection the view no longer holds.
                if (repartitionView.EquipmentRepartitions is not null && (repartitionView.EquipmentRepartitions.IsEditing || repartitionView.EquipmentRepartitions.IsModifying))
                {
                    repartitionView.EquipmentRepartitions.CancelEdit();
                }

                // Setting the value without edit keeps the load from marking the equipment as
                // modified.
                repartitionView.SetValueWithoutEdit(EquipmentView.EquipmentRepartitionsProperty, data.Value);
            }

            ComputeRepartitionFooter();

            if (CurrentItems.CurrentItem.EquipmentRepartitions is not null)
            {
                // A FarmId ascending sort is added to the current item's collection on each load.
                CurrentItems.CurrentItem.EquipmentRepartitions.SortDescriptions.Add(new SortDescription(nameof(EquipmentRepartitionView.FarmId), ListSortDirection.Ascending));
            }
        }
        /// <summary>
        /// Farms of the current item's farm group are loaded as reference data at base level. When
        /// the item has no farm group, Guid.Empty is sent as the only group id. Any business errors
        /// go through CheckBusinessResult.
        /// </summary>
        private void InitRepartitionsCache()
        {
            var currentFarmGroupId = CurrentItems.CurrentItem.FarmGroupId.HasValue ? CurrentItems.CurrentItem.FarmGroupId.Value : Guid.Empty;
            var provider = InstanceFor(LookupFarmDataProvider.Description);
            var filter = new LookupFarmFilter
                         {
                             LoadingLevel = LoadingLevel.Base,
                             DataKinds = DataKinds.Reference,
                             FarmGroupIds = [currentFarmGroupId]
                         };
            CheckBusinessResult(provider.GetEntities(filter));
        }

        /// <summary>
        /// Requires the current item's maintenances and each maintenance's Supplies and FarmLabors
        /// to be non-null, because they are enumerated directly. HashSets remove duplicate ids, so
        /// each referenced entity is requested once per cache. Maintenances with no supplier or no
        /// supplier id add nothing to the supplier set.
        /// </summary>
        private void InitMaintenancesCache()
        {
            var maintenances = CurrentItems.CurrentItem.EquipmentMaintenances;
            InitOperationCache(new HashSet<Guid>(maintenances.Select(m => m.OperationId)));
            InitSupplyCache(new HashSet<Guid>(maintenances.SelectMany(m => m.Supplies.Select(s => s.SupplyId))));
            InitFarmLaborCache(new HashSet<Guid>(maintenances.SelectMany(m => m.FarmLabors.Select(s => s.FarmLaborId))));
            InitSupplierCache(new HashSet<Guid>(maintenances.Where(item => item.Supplier?.SupplierId is not null).Select(m => m.Supplier.SupplierId.Value)));
            InitStatusCache();
        }

        /// <summary>
        /// Statuses are loaded without an id filter, so every status at base level is cached.
        /// </summary>
        private void InitStatusCache()
        {
            LookupEquipmentMaintenanceStatusFilter filter = new()
                                                            {
                                                                LoadingLevel = LoadingLevel.Base
                                                            };

            CheckBusinessResult(InstanceFor(LookupEquipmentMaintenanceStatusDataProvider.ContextDescription).GetEntities(filter));
        }

        /// <summary>
        /// RespectThreshold is off, so every requested id is loaded at minimum level, whatever the
        /// provider's usual limit.
        /// </summary>
        private void InitOperationCache(HashSet<Guid> operationIds)
        {
            var filter = new LookupOperationFilter
                         {
                             IdsToLoad = operationIds,
                             LoadingLevel = LoadingLevel.Minimum,
                             DataKinds = DataKinds.Reference,
                             RespectThreshold = false
                         };
            CheckBusinessResult(InstanceFor(LookupOperationDataProvider.Description).GetEntities(filter));
        }

        private void InitSupplyCache(HashSet<Guid> supplyIds)
        {
            var filter = new LookupSupplyFilter
                         {
                             IdsToLoad = supplyIds,
                             LoadingLevel = LoadingLevel.Minimum,
                             SupplyCategories = SupplyCategories.All,
                             SupplyKinds = SupplyKinds.Common | SupplyKinds.Commercial,
                             DataKinds = DataKinds.Reference,
                             RespectThreshold = false
                         };
            CheckBusinessResult(InstanceFor(LookupSupplyDataProvider.Description).GetEntities(filter));
        }

        private void InitFarmLaborCache(HashSet<Guid> farmLaborIds)
        {
            // Farm labor is looked up among third parties of the Individual category.
            var filter = new LookupThirdFilter
                         {
                             IdsToLoad = farmLaborIds,
                             LoadingLevel = LoadingLevel.Minimum,
                             ThirdCategories = ThirdCategories.Individual,
                             RespectThreshold = false
                         };
            CheckBusinessResult(InstanceFor(LookupThirdDataProvider.Description).GetEntities(filter));
        }

        private void InitSupplierCache(HashSet<Guid> supplierIds)
        {
            var filter = new LookupExternalThirdFilter
                         {
                             IdsToLoad = supplierIds,
                             LoadingLevel = LoadingLevel.Minimum,
                             ThirdKinds = ThirdKinds.Supplier,
                             RespectThreshold = false
                         };

            // The supplier lookup is narrowed to the current farm group only when the item has
            // one; otherwise no group filter is set.
            if (CurrentItems.CurrentItem.FarmGroupId.HasValue)
            {
                filter.FarmGroupId = CurrentItems.CurrentItem.FarmGroupId.Value;
            }

            CheckBusinessResult(InstanceFor(LookupExternalThirdDataProvider.Description).GetEntities(filter));
        }

        /// <summary>
        /// Reentrancy guard: while set, ComputeRepartitionFooter does not trigger another reload
        /// when the current-year list is empty.
        /// </summary>
        private bool _isReloadingRepartitions;

        public string RepartitionTotalFooter
        {
            get => GetValue(RepartitionTotalFooterProperty);
            set => SetValue(RepartitionTotalFooterProperty, value);
        }

        public string RepartitionPercentageFooter
        {
            get => GetValue(RepartitionPercentageFooterProperty);
            set => SetValue(RepartitionPercentageFooterProperty, value);
        }

        /// <summary>
        /// Percentages are stored as fractions. The proposed value is scaled by _percent and must
        /// lie between 0 and _percent, or an error is added to the business result. A null value
        /// passes unchecked.
        /// </summary>
        private void PercentageProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<EquipmentRepartition, EquipmentRepartitionView, decimal?> e)
        {
            if (e.ProposedValue is not null)
            {
                ConsistencyRule.CheckNumberRange(e.ProposedValue.Value * _percent, 0, _percent, e.EntityView.Entity,
                    "Core.Equipment.InputEquipmentForm.EquipmentRepartitions.Percentage", e.BusinessResult, BusinessViolationLevel.Error);
            }
        }

        /// <summary>
        /// Keeps a two-farm split complementary. When the current year has exactly two
        /// repartitions, the other one gets 1 minus this one's percentage, with null read as 0. For
        /// example, 0.3 sets the other to 0.7. With any other count nothing changes.
        /// </summary>
        public void ComputeRepartition(EquipmentRepartitionView view)
        {
            // Only for campaign (the view is filtered so we have only for campaign)
            if (CurrentItems.CurrentItem.EquipmentRepartitions is not null && CurrentItems.CurrentItem.EquipmentRepartitions.Count(i => i.HarvestYearId == CurrentHarvestYearId) == 2)
            {
                // The other row is picked by a hash code that differs from the edited view's hash
                // code.
                var equipmentRepartition = CurrentItems.CurrentItem.EquipmentRepartitions.First(i => i.GetHashCode() != view.GetHashCode() && i.HarvestYearId == CurrentHarvestYearId);
                equipmentRepartition.BeginEdit();
                equipmentRepartition.Percentage = 1 - (view.Percentage ?? 0);
                equipmentRepartition.EndEdit();
            }
        }

        /// <summary>
        /// When the current item has no repartitions, the total label is left unchanged and the
        /// percentage footer shows 0.
        /// </summary>
        private void ComputeRepartitionFooter()
        {
            var percentage = default(decimal);
            if (CurrentItems?.CurrentItem?.EquipmentRepartitions is not null)
            {
                if (CurrentItems?.CurrentItem?.EquipmentRepartitions.Count > 0)
                {
                    // The current-year rows are read from UpdatingEntity, so pending edits are
                    // counted.
                    var equipRepartition = CurrentItems.CurrentItem.UpdatingEntity.EquipmentRepartitions
                                                       .Where(item => item.HarvestYearId == CurrentHarvestYearId).ToList();
                    // If the current year has no rows, the data is reloaded once under the guard.
                    // The nested footer call inside LoadRepartitionData then sets both footers, so
                    // this call returns without formatting again.
                    if ((equipRepartition is null || !equipRepartition.Any()) && !_isReloadingRepartitions)
                    {
                        _isReloadingRepartitions = true;
                        try
                        {
                            LoadRepartitionData([CurrentItems.CurrentItem.Entity]);
                        }
                        finally
                        {
                            _isReloadingRepartitions = false;
                        }

                        return;
                    }

                    // Rows with no percentage or a zero percentage are ignored in the equality
                    // test and in the sum.
                    var valuedRepartitions = equipRepartition.Where(i => i.Percentage is not null && i.Percentage != 0).ToList();
                    var first = valuedRepartitions.FirstOrDefault();
                    var hasSameRepartition = false;
                    if (first is not null)
                    {
                        hasSameRepartition = valuedRepartitions.All(s => s.Percentage == first.Percentage);
                    }

                    // Equal shares that match 1 divided by the number of distinct farms, compared
                    // at 4 decimals, are shown as a full 100% total. For example, three farms at
                    // 0.3333 each match 1/3 rounded, but 0.3333 × 3 = 0.9999, so the rounded-total
                    // label is used. Two farms at 0.5 give exactly 1, so the plain total label is
                    // used.
                    if (hasSameRepartition)
                    {
                        var count = valuedRepartitions.Select(i => i.FarmId).Distinct().Count();
                        if (Lanlavik.Math.Round(Lanlavik.Math.RoundKind.ToNearest, 1m / count, 4) == Lanlavik.Math.Round(Lanlavik.Math.RoundKind.ToNearest, first.Percentage.Value, 4))
                        {
                            if (first.Percentage.Value * count == 1m)
                            {
                                RepartitionTotalFooter = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.RepartitionFooterTotal");
                            }
                            else
                            {
                                RepartitionTotalFooter = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.RepartitionFooterRoundedTotal");
                            }

                            percentage = 1m;
                        }
                        else
                        {
                            // Equal shares that are not an even split fall back to the plain sum.
                            // An example is two farms at 0.4 each, giving 0.8.
                            percentage = valuedRepartitions.Select(item => item.Percentage).Sum().Value;
                            RepartitionTotalFooter = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.RepartitionFooterTotal");
                        }
                    }
                    else
                    {
                        // Sum of decimal? over an empty list is 0, so .Value is safe when no
                        // valued rows remain.
                        percentage = valuedRepartitions.Select(item => item.Percentage).Sum().Value;
                        RepartitionTotalFooter = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.RepartitionFooterTotal");
                    }
                }
            }

            // The fraction is scaled by _percent and formatted with the invariant culture into the
            // resource pattern.
            RepartitionPercentageFooter = string.Format(CultureInfo.InvariantCulture, ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.RepartitionPercentage"), percentage * _percent);
        }

        /// <summary>
        /// Same lazy-load pattern as the repartition grid. Maintenances are loaded first because
        /// InitMaintenancesCache reads the current item's maintenances to collect the ids it
        /// preloads.
        /// </summary>
        private void EquipmentMaintenancesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<EquipmentView> e)
        {
            // Load only if there is no data yet.
            if (e.ParentView.Entity.EquipmentMaintenances is not null)
            {
                return;
            }

            if (e.ParentView.IsModifying && e.ParentView.IsAdding)
            {
                Manager.SaveExecutedDefault(this);
            }

            // First, we want to load the data of the current parent view
            LoadMaintenancesData(e.ParentView.Entity);

            // Second, we preload caches of the maintenances.
            InitMaintenancesCache();
        }
    }
}

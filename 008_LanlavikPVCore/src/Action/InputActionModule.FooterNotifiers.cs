/*
 * Handles the footer pickers of the current action and loads its sub-collections on demand. Each
 * picker handler answers a three-step exchange carried by its event args: CanExecute decides
 * whether the button is enabled, ShowWindow fills the picker's starting filter and locks, and
 * SelectEntity writes the chosen id into CurrentItems.CurrentItem. The LoadingValueOnVisible
 * handlers call LoadData with a single ActionInfoLevels value, but only while the matching
 * collection is still null. The Add helpers first load the chosen id, plus the ids already
 * present, into the matching lookup provider, and only then assign it to the description or
 * collection line.
 */
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Document;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Classe <see cref="InputActionModule"/>
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, InputAction.ActionView>, ICropProvider
    {
        #region Handlers
        #region Notified_SupplyFooter
        /// <summary>
        /// Supply picker. When IsCurrentActionAdvised is true, only Plant is offered; otherwise
        /// Apport, MTEffluent, Elt and Plant are combined. The same choice is made at CanExecute
        /// and at ShowWindow, so the categories that enable the button match those the window opens
        /// with.
        /// </summary>
        private void Notified_SupplyFooter(object sender, SupplyFooterNotifierEventArgs e)
        {
            // With a null argument or the None level, nothing is written to the args, so the
            // caller keeps whatever values it set.
            if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.CanExecute:
                        if (this.IsCurrentActionAdvised)
                        {
                            e.SupplyCategories = SupplyCategories.Plant;
                        }
                        else
                        {
                            e.SupplyCategories = SupplyCategories.Apport | SupplyCategories.MTEffluent | SupplyCategories.Elt | SupplyCategories.Plant;
                        }
                        // At this level the button is enabled whichever category set was chosen
                        // above.
                        e.CanExecute = true;
                        break;

                    case FooterNotifierLevel.ShowWindow:
                        {
                            e.CanExecute = true;

                            // A new DefaultFilterSettings is created and filled through Copy,
                            // rather than handing over ActionFilter.DefaultFilterSettings itself.
                            e.DefaultFilter = new DefaultFilterSettings();
                            e.DefaultFilter.Copy(this.ActionFilter.DefaultFilterSettings);
                            // ActionDescription is read with no null check, so ShowWindow requires
                            // a current action whose description is loaded.
                            e.CurrentFarmGroupId = this.CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
                            if (this.IsCurrentActionAdvised)
                            {
                                e.SupplyCategories = SupplyCategories.Plant;
                            }
                            else
                            {
                                e.SupplyCategories = SupplyCategories.Apport | SupplyCategories.MTEffluent | SupplyCategories.Elt | SupplyCategories.Plant;
                            }
                        }
                        break;

                    case FooterNotifierLevel.SelectEntity:
                        {
                            // When the entity has no supply collection, an empty
                            // ActionSupplyCollection view is created so that ActionSupplies is not
                            // null when the chosen id is written below.
                            if (this.CurrentItems.CurrentItem.Entity.ActionSupplies == null)
                            {
                                ActionView.ActionSuppliesProperty.CreateViewFromEntity(this.CurrentItems.CurrentItem, new ActionSupplyCollection());
                            }
                            // Only the chosen supply is requested, for the harvest year of the
                            // module filter. All four categories are passed whatever
                            // IsCurrentActionAdvised says, so an id picked under either category
                            // rule can be found.
                            var filter = new LookupSupplyFilter
                            {
                                IdsToLoad = new HashSet<Guid>
                                {
                                    e.AddedEntityId,
                                },
                                LoadingLevel = LoadingLevel.Loaded,
                                DataKinds = DataKinds.Exterior,
                                MustAddTextToWaterSupplies = true,
                                CurrentHarvestYearId = this.ActionFilter.DefaultFilterSettings.HarvestYearId,
                                SupplyCategories = SupplyCategories.Apport | SupplyCategories.MTEffluent | SupplyCategories.Elt | SupplyCategories.Plant,
                            };

                            BusinessResult businessResult;
                            this.LookupSupplyDataProviderDescription.GetEntities(filter, out businessResult);
                            // The id is written only when CheckBusinessResult returns true;
                            // otherwise the current supply line keeps its previous ProdFactId.
                            if (this.CheckBusinessResult(businessResult))
                            {
                                // BeginEdit precedes the assignment. No EndEdit follows in this
                                // handler, so the line is still in edit mode when the handler
                                // returns.
                                this.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.BeginEdit();
                                this.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId = e.AddedEntityId;
                            }
                        }
                        break;
                }
            }
        }
        #endregion

        #region Notified_FarmLaborFooter

        /// <summary>
        /// Farm labor picker. CanExecute sets true unconditionally, the window opens on the
        /// action's farm group, and a selection is added as a third of the action through
        /// AddActionThird.
        /// </summary>
        private void Notified_FarmLaborFooter(object sender, FarmLaborFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.CanExecute:
                        e.CanExecute = true;
                        break;

                    case FooterNotifierLevel.ShowWindow:
                        e.FarmGroupId = this.CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
                        // The farm group filter is locked to the action's group, while
                        // LockFarmLaborKinds false leaves the labor-kind filter free for the user.
                        e.LockFarmGroup = true;
                        e.LockFarmLaborKinds = false;
                        break;

                    case FooterNotifierLevel.SelectEntity:
                        {
                            this.AddActionThird(e.AddedEntityId);
                        }
                        break;
                }
            }
        }
        #endregion

        #region Notified_UnitFooter
        /// <summary>
        /// Unit picker. There is no ShowWindow case, so at that level the args are left untouched.
        /// A selection is applied to the harvest line currently selected.
        /// </summary>
        private void Notified_UnitFooter(object sender, UnitFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.CanExecute:
                        e.CanExecute = true;
                        break;

                    case FooterNotifierLevel.SelectEntity:
                        {
                            // All three levels are checked: with no action, no harvest collection
                            // or no selected harvest line, the chosen unit is dropped without any
                            // message.
                            if (this.CurrentItems.CurrentItem != null
                                && this.CurrentItems.CurrentItem.ActionHarvests != null && this.CurrentItems.CurrentItem.ActionHarvests.CurrentItem != null)
                            {
                                // Invalidate runs before GetEntity, so the lookup is not answered
                                // from state held before the picker opened. When GetEntity returns
                                // null, UnitId is not changed.
                                this.LookupUnitDataProviderApplicationDescription.Invalidate();
                                if (this.LookupUnitDataProviderApplicationDescription.GetEntity(e.AddedEntityId) != null)
                                {
                                    // The harvest line is put into edit mode before UnitId is set,
                                    // and it is left open here.
                                    CurrentItems.CurrentItem.ActionHarvests.CurrentItem.BeginEdit();
                                    this.CurrentItems.CurrentItem.ActionHarvests.CurrentItem.UnitId = e.AddedEntityId;
                                }
                            }
                        }
                        break;
                }
            }
        }
        #endregion

        #region Notified_HarvestFooter

        /// <summary>
        /// Harvest picker, filtered on the botanical species of the action's first plot.
        /// </summary>
        private void Notified_HarvestFooter(object sender, HarvestFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.CanExecute:
                        // The button is enabled only when the first plot has a positive botanical
                        // species id. With 0 or a negative value, no harvest can be chosen. When
                        // ActionPlots is not loaded or holds no plot, the button stays disabled.
                        if (!this.CurrentItems.CurrentItem.ActionPlots.IsNullOrEmpty()
                            && this.LookupPlotDataProviderDescription.GetEntity(this.CurrentItems.CurrentItem.ActionPlots.First().PlotId).BotanicalSpeciesId > 0)
                        {
                            e.CanExecute = true;
                        }
                        else
                        {
                            e.CanExecute = false;
                        }
                        break;

                    case FooterNotifierLevel.ShowWindow:
                        {
                            // ActionPlots[0] is read without the emptiness check made at
                            // CanExecute, so this relies on ShowWindow following a CanExecute that
                            // returned true. Example: if the first plot has species 12, the window
                            // opens filtered on 12.
                            var entityBotanicalSpeciesId = this.LookupPlotDataProviderDescription.GetEntity(this.CurrentItems.CurrentItem.ActionPlots[0].PlotId).BotanicalSpeciesId;
                            e.BotanicalSpeciesId = entityBotanicalSpeciesId;
                            // Locking keeps the user from switching to harvests of another species
                            // than the first plot's.
                            e.LockBotanicalSpecies = true;
                        }
                        break;

                    case FooterNotifierLevel.SelectEntity:
                        {
                            // AddActionHarvest refreshes the harvest lookup and writes the id onto
                            // the current harvest line.
                            this.AddActionHarvest(e.AddedEntityId);
                        }
                        break;
                }
            }
        }
        #endregion

        #region Notified_EquipmentFooter
        /// <summary>
        /// Equipment picker. It is enabled unconditionally, opens with a copy of the module filter
        /// and is locked on the action's farm group.
        /// </summary>
        private void Notified_EquipmentFooter(object sender, EquipmentFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.CanExecute:
                        e.CanExecute = true;
                        break;

                    case FooterNotifierLevel.ShowWindow:
                        {
                            e.CanExecute = true;
                            // Same pattern as the supply picker: a new settings object is created
                            // and filled through Copy.
                            e.DefaultFilter = new DefaultFilterSettings();
                            e.DefaultFilter.Copy(this.ActionFilter.DefaultFilterSettings);
                            e.CurrentFarmGroupId = this.CurrentItems.CurrentItem.ActionDescription.FarmGroupId;
                            e.LockFarmGroup = true;
                        }
                        break;

                    case FooterNotifierLevel.SelectEntity:
                        {
                            // AddActionEquipment reloads the equipment lookup and commits the id
                            // on the current equipment line.
                            this.AddActionEquipment(e.AddedEntityId);
                        }
                        break;
                }
            }
        }
        #endregion


        #region ActionPlotsProperty_LoadingValueOnVisible
        /// <summary>
        /// Loads plots only while ActionPlots is null and the item is not cancelling an edit.
        /// Unlike the other loaders, IsAdding is not tested, so plots also load for an action being
        /// added.
        /// </summary>
        void ActionPlotsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputAction.ActionView> e)
        {
            if (this.CurrentItems != null
                && this.CurrentItems.CurrentItem != null
                && this.CurrentItems.CurrentItem.ActionPlots == null
                && this.CurrentItems.CurrentItem.IsCancelingEdit == false)
            {
                // Only the Plots level is requested; both remaining arguments are passed as null.
                this.LoadData(ActionInfoLevels.Plots, null, null);
            }
        }
        #endregion

        #region ActionSummaryProperty_LoadingValueOnVisible
        /// <summary>
        /// Works on e.ParentView rather than CurrentItems.CurrentItem. It does nothing for a view
        /// being added or one that already has a summary.
        /// </summary>
        void ActionSummaryProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputAction.ActionView> e)
        {
            var actionView = e.ParentView;
            if (!actionView.IsAdding && actionView.ActionSummary == null)
            {
                // StopWait sits in a finally block, so the wait cursor is cleared even when
                // LoadActionDetail or UpdateProdFactFooters throws.
                Hourglass.StartWait();
                var businessResult = new BusinessResult();
                try
                {
                    // Called with ActionInfoLevels.None and a shared BusinessResult that collects
                    // violations instead of returning them. The footers are refreshed only after
                    // the details are loaded.
                    this.LoadActionDetail(actionView, ActionInfoLevels.None, null, businessResult);
                    actionView.UpdateProdFactFooters();
                }
                finally
                {
                    Hourglass.StopWait();
                }
                // On success, a new ActionSummary is put on the entity. When there are violations,
                // no summary is set and ThrowBusinessResult is reached only after StopWait has
                // run.
                if (!businessResult.HasViolations())
                {
                    actionView.Entity.ActionSummary = new ActionSummary();
                }
                else
                {
                    this.ThrowBusinessResult(businessResult);
                }
            }
        }
        #endregion

        #region ActionEquipmentsProperty_LoadingValueOnVisible
        /// <summary>
        /// Shared loader pattern, also followed for documents, thirds, harvests and supplies: skip
        /// items being added or cancelling an edit, load once while the collection is null, then
        /// set CanNavigateOnError on what was loaded.
        /// </summary>
        void ActionEquipmentsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputAction.ActionView> e)
        {
            if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.IsAdding && !this.CurrentItems.CurrentItem.IsCancelingEdit)
            {
                if (this.CurrentItems.CurrentItem.ActionEquipments == null)
                {
                    this.LoadData(ActionInfoLevels.Equipments, null, null);
                    // The collection is tested again because LoadData is not relied on to produce
                    // one; CanNavigateOnError is set only when it exists.
                    if (this.CurrentItems.CurrentItem.ActionEquipments != null)
                    {
                        this.CurrentItems.CurrentItem.ActionEquipments.CanNavigateOnError = true;
                    }
                }

            }
        }
        #endregion

        #region ActionDocumentProperty_LoadingValueOnVisible
        /// <summary>
        /// Documents follow the same load-once pattern, using the Documents level.
        /// </summary>
        void ActionDocumentProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputAction.ActionView> e)
        {
            if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.IsAdding && !this.CurrentItems.CurrentItem.IsCancelingEdit)
            {
                if (this.CurrentItems.CurrentItem.ActionDocuments == null)
                {
                    this.LoadData(ActionInfoLevels.Documents, null, null);
                    if (this.CurrentItems.CurrentItem.ActionDocuments != null)
                    {
                        this.CurrentItems.CurrentItem.ActionDocuments.CanNavigateOnError = true;
                    }
                }

            }
        }
        #endregion

        #region ActionThirdsProperty_LoadingValueOnVisible
        /// <summary>
        /// Thirds follow the same load-once pattern, using the Thirds level.
        /// </summary>
        void ActionThirdsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputAction.ActionView> e)
        {
            if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.IsAdding && !this.CurrentItems.CurrentItem.IsCancelingEdit)
            {
                if (this.CurrentItems.CurrentItem.ActionThirds == null)
                {
                    this.LoadData(ActionInfoLevels.Thirds, null, null);
                    if (this.CurrentItems.CurrentItem.ActionThirds != null)
                    {
                        this.CurrentItems.CurrentItem.ActionThirds.CanNavigateOnError = true;
                    }
                }

            }
        }
        #endregion

        #region ActionHarvestsProperty_LoadingValueOnVisible
        /// <summary>
        /// Harvests follow the same load-once pattern, using the Harvests level.
        /// </summary>
        void ActionHarvestsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputAction.ActionView> e)
        {
            if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.IsAdding && !this.CurrentItems.CurrentItem.IsCancelingEdit)
            {
                if (this.CurrentItems.CurrentItem.ActionHarvests == null)
                {
                    this.LoadData(ActionInfoLevels.Harvests, null, null);
                    if (this.CurrentItems.CurrentItem.ActionHarvests != null)
                    {
                        this.CurrentItems.CurrentItem.ActionHarvests.CanNavigateOnError = true;
                    }
                }

            }
        }
        #endregion

        #region ActionSuppliesProperty_LoadingValueOnVisible
        /// <summary>
        /// Supplies follow the load-once pattern and also recompute the drench volume.
        /// </summary>
        void ActionSuppliesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputAction.ActionView> e)
        {
            if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.IsAdding && !this.CurrentItems.CurrentItem.IsCancelingEdit)
            {
                if (this.CurrentItems.CurrentItem.ActionSupplies == null)
                {
                    this.LoadData(ActionInfoLevels.Supplies, null, null);
                    if (this.CurrentItems.CurrentItem.ActionSupplies != null)
                    {
                        this.CurrentItems.CurrentItem.ActionSupplies.CanNavigateOnError = true;
                    }
                }
                // This test runs on every visibility event, not only after the first load. All of
                // these must hold: the ReadWrite drench override right, NeedCalculateDrenchVolume
                // true, and at least one loaded plot. A null description makes the first
                // comparison false, and the chain stops there.
                if (this.CurrentItems?.CurrentItem?.ActionDescription?.SupplyDrenchOverrideRightType == RightType.ReadWrite && this.CurrentItems.CurrentItem.ActionDescription.NeedCalculateDrenchVolume && this.CurrentItems.CurrentItem.ActionPlots != null && this.CurrentItems.CurrentItem.ActionPlots.Any())
                {
                    // UpdateActionDrench receives the module's ActionSettings.
                    this.CurrentItems.CurrentItem.ActionDescription.UpdateActionDrench(this.ActionSettings);
                }
            }
        }
        #endregion

        #region ActionWeatherProperty_LoadingValueOnVisible
        /// <summary>
        /// Weather is refreshed each time it becomes visible, as long as the current item has
        /// plots. IsAdding and IsCancelingEdit are not tested here.
        /// </summary>
        void ActionWeatherProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<InputAction.ActionView> e)
        {
            if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.ActionPlots.IsNullOrEmpty())
            {
                // The current item is wrapped in a one-item list, and false is passed as the
                // second argument of UpdateWeatherData.
                var businessResult = this.UpdateWeatherData(new List<InputAction.ActionView> { this.CurrentItems.CurrentItem }, false);
                // The return value of CheckBusinessResult is not used, so the handler ends the
                // same way whatever the outcome.
                this.CheckBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Gives a view a weather record with a fresh Guid when it has none. It does nothing for a
        /// null view, a view being added, or one cancelling an edit. An existing ActionWeather is
        /// never replaced.
        /// </summary>
        private static void InitActionWeather(InputAction.ActionView actionView)
        {
            if (actionView != null && !actionView.IsAdding && !actionView.IsCancelingEdit)
            {
                if (actionView.ActionWeather == null)
                {
                    actionView.Entity.ActionWeather = new ActionWeather() { Id = Guid.NewGuid() };
                }
            }
        }
        #endregion
        #endregion

        #region Methods

        #region AddMotivation
        /// <summary>
        /// Refreshes the motivation context lookup and then writes the chosen id into
        /// ActionDescription. Without a current action it does nothing.
        /// </summary>
        private void AddMotivation(Guid motivationId)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                var motivationIds = new HashSet<Guid>();
                motivationIds.Add(motivationId);
                foreach (var item in this.CurrentItems)
                {
                    motivationIds.Add(item.Id);
                }
                if (motivationIds.Any())
                {
                    this.LookupMotivationDataProviderContextDescription.Invalidate();
                    var filter = new LookupMotivationFilter
                                {
                                    IdsToLoad = motivationIds,
                                    LoadingLevel = LoadingLevel.Loaded,
                                    DataKinds = DataKinds.Exterior,
                                };
                    BusinessResult businessResult;
                    // InitEntities is used here, while the operation and equipment helpers call
                    // GetEntities.
                    this.LookupMotivationDataProviderContextDescription.InitEntities(filter, out businessResult);
                    // ThrowBusinessResult is called before BeginEdit, so an exception raised here
                    // leaves MotivationId unchanged.
                    this.ThrowBusinessResult(businessResult);
                }
                // BeginEdit opens an edit on the description; no EndEdit follows, so committing is
                // left to the surrounding edit flow.
                this.CurrentItems.CurrentItem.ActionDescription.BeginEdit();
                this.CurrentItems.CurrentItem.ActionDescription.MotivationId = motivationId;
            }
        }
        #endregion

        #region AddOperation
        /// <summary>
        /// Loads only the chosen operation, at the Description and OperationRequeteData levels, and
        /// then sets OperationId on the current action's description.
        /// </summary>
        private void AddOperation(Guid operationId)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                var operationIds = new HashSet<Guid>();
                operationIds.Add(operationId);
                this.LookupOperationDataProviderDescription.Invalidate();
                var filter = new LookupOperationFilter
                            {
                                IdsToLoad = operationIds,
                                DataKinds = DataKinds.Exterior,
                                LoadingLevel = LoadingLevel.Loaded,
                                OperationInfoLevels = OperationInfoLevels.Description | OperationInfoLevels.OperationRequeteData,
                            };
                BusinessResult businessResult;
                LookupOperationDataProviderDescription.GetEntities(filter, out businessResult);
                // An exception from this call stops the method before OperationId is assigned.
                this.ThrowBusinessResult(businessResult);
                this.CurrentItems.CurrentItem.ActionDescription.BeginEdit();
                this.CurrentItems.CurrentItem.ActionDescription.OperationId = operationId;
            }
        }
        #endregion

        #region AddBurryingMode
        /// <summary>
        /// Same steps as AddMotivation, applied to the burrying mode lookup and BurryingModeId.
        /// </summary>
        private void AddBurryingMode(Guid burryingModeId)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                var burryingModeIds = new HashSet<Guid>();
                burryingModeIds.Add(burryingModeId);
                foreach (var item in this.CurrentItems)
                {
                    burryingModeIds.Add(item.Id);
                }
                if (burryingModeIds.Any())
                {
                    this.LookupBurryingModeDataProviderContextDescription.Invalidate();
                    var filter = new LookupBurryingModeFilter
                    {
                        IdsToLoad = burryingModeIds,
                        LoadingLevel = LoadingLevel.Loaded,
                        DataKinds = DataKinds.Exterior,
                    };
                    BusinessResult businessResult;
                    this.LookupBurryingModeDataProviderContextDescription.InitEntities(filter, out businessResult);
                    this.ThrowBusinessResult(businessResult);
                }
                this.CurrentItems.CurrentItem.ActionDescription.BeginEdit();
                this.CurrentItems.CurrentItem.ActionDescription.BurryingModeId = burryingModeId;
            }
        }
        #endregion

        #region AddActionEquipment
        /// <summary>
        /// The lookup is reloaded with every ProdFactId already on the action plus the new one.
        /// Example: with equipments A and B present, picking C loads {A, B, C}; picking A again
        /// loads {A, B}, because the HashSet drops the duplicate.
        /// </summary>
        private void AddActionEquipment(Guid equipmentId)
        {
            // When the collection view is null, the lookup refresh is skipped and only the chosen
            // id is written below.
            if (this.CurrentItems.CurrentItem.ActionEquipments != null)
            {
                var equipmentIds = new HashSet<Guid>();
                equipmentIds.UnionWith(this.CurrentItems.CurrentItem.ActionEquipments.Select(item => item.ProdFactId));

                equipmentIds.Add(equipmentId);
                // InvalidateAllQueries runs before GetEntities so that the reload is not served
                // from earlier queries.
                this.LookupEquipmentDataProviderDescription.InvalidateAllQueries();
                var filter = new LookupEquipmentFilter
                {
                    IdsToLoad = equipmentIds,
                    LoadingLevel = LoadingLevel.Loaded,
                };
                BusinessResult businessResult;
                this.LookupEquipmentDataProviderDescription.GetEntities(filter, out businessResult);
                this.ThrowBusinessResult(businessResult);
            }
            // This tests the entity's collection, not the view's. An empty
            // ActionEquipmentCollection view is created so that ActionEquipments is not null for
            // the assignment below.
            if (this.CurrentItems.CurrentItem.Entity.ActionEquipments == null)
            {
                ActionView.ActionEquipmentsProperty.CreateViewFromEntity(this.CurrentItems.CurrentItem, new ActionEquipmentCollection());
            }
            // BeginEdit, the assignment and EndEdit run together here, so the equipment line is
            // committed as soon as it is set. CurrentItems.CurrentItem is not null-checked in this
            // method.
            this.CurrentItems.CurrentItem.ActionEquipments.CurrentItem.BeginEdit();
            this.CurrentItems.CurrentItem.ActionEquipments.CurrentItem.ProdFactId = equipmentId;
            this.CurrentItems.CurrentItem.ActionEquipments.CurrentItem.EndEdit();
        }
        #endregion

        #region AddBurryingDelay
        /// <summary>
        /// Same steps as AddMotivation, applied to the burrying delay lookup and BurryingDelayId.
        /// </summary>
        private void AddBurryingDelay(Guid burryingDelayId)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                var burryingDelayIds = new HashSet<Guid>();
                burryingDelayIds.Add(burryingDelayId);
                foreach (var item in this.CurrentItems)
                {
                    burryingDelayIds.Add(item.Id);
                }
                if (burryingDelayIds.Any())
                {
                    this.LookupBurryingDelayDataProviderContextDescription.Invalidate();
                    var filter = new LookupBurryingDelayFilter
                    {
                        IdsToLoad = burryingDelayIds,
                        LoadingLevel = LoadingLevel.Loaded,
                        DataKinds = DataKinds.Exterior,
                    };
                    BusinessResult businessResult;
                    this.LookupBurryingDelayDataProviderContextDescription.InitEntities(filter, out businessResult);
                    this.ThrowBusinessResult(businessResult);
                }
                this.CurrentItems.CurrentItem.ActionDescription.BeginEdit();
                this.CurrentItems.CurrentItem.ActionDescription.BurryingDelayId = burryingDelayId;
            }
        }
        #endregion

        #region AddActionHarvest
        /// <summary>
        /// Same steps as AddActionEquipment, with one difference: the harvest lookup is emptied
        /// with Clear before it is reloaded with the existing ids plus the new one.
        /// </summary>
        private void AddActionHarvest(Guid harvestId)
        {
            if (this.CurrentItems.CurrentItem.ActionHarvests != null)
            {
                var harvestIds = new HashSet<Guid>();
                harvestIds.UnionWith(this.CurrentItems.CurrentItem.ActionHarvests.Select(item => item.ProdFactId));

                harvestIds.Add(harvestId);
                this.LookupHarvestDataProviderDescription.Clear();
                var filter = new LookupHarvestFilter
                {
                    IdsToLoad = harvestIds,
                    LoadingLevel = LoadingLevel.Loaded,
                };
                BusinessResult businessResult;
                this.LookupHarvestDataProviderDescription.GetEntities(filter, out businessResult);
                this.ThrowBusinessResult(businessResult);
            }
            // An empty ActionHarvestCollection view is created when the entity has no harvests, so
            // that the line can be assigned below.
            if (this.CurrentItems.CurrentItem.Entity.ActionHarvests == null)
            {
                ActionView.ActionHarvestsProperty.CreateViewFromEntity(this.CurrentItems.CurrentItem, new ActionHarvestCollection());
            }
            // The harvest line is committed with EndEdit right after ProdFactId is set.
            this.CurrentItems.CurrentItem.ActionHarvests.CurrentItem.BeginEdit();
            this.CurrentItems.CurrentItem.ActionHarvests.CurrentItem.ProdFactId = harvestId;
            this.CurrentItems.CurrentItem.ActionHarvests.CurrentItem.EndEdit();
        }
        #endregion

        #endregion
    }
}

/*
 * Connects the action-entry module to the lookup and notifier infrastructure. InitLookup
 * subscribes a handler to the Initialize event of each lookup module, selected by the view
 * property that lookup fills, so each handler can adjust that lookup's parameters when it
 * initializes. AddNotifier gets UI notifiers from the base module by their description keys and
 * subscribes a handler to each one's Notified event. Two of those handlers are defined here: one
 * decides whether the action-status lookup hides the advised status, and the other sets how the
 * phenological stage lookup loads. Each call to InitLookup or AddNotifier adds subscriptions with
 * +=, so a handler runs once for every call that registered it.
 */
using System;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Module de saisie d'un acte
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
    {
        /// <summary>
        /// Permet d'initialiser le lookup
        /// </summary>
        private void InitLookup()
        {
            // LookupEvents is indexed by the view property the lookup fills, so this handler is
            // attached to the operation lookup as used for the description's OperationId.
            LookupOperationModule.LookupEvents[ActionDescriptionView.OperationIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Operation.LookupOperationFilter>>(this.InitializeLookupOperation);
            // The status lookup uses the handler named InputActionModule_Initialize, defined
            // below, which sets HideAdvised.
            LookupActionStatusModule.LookupEvents[ActionDescriptionView.ActionStatusIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Lanlavik.PV.Common.Action.LookupActionStatusFilter>>(this.InputActionModule_Initialize);
            LookupGrowthStageModule.LookupEvents[ActionPlotView.GrowthStageIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Crop.LookupGrowthStageFilter>>(this.InitializeLookupGrowthStage);
            LookupPlotModule.LookupEvents[ActionPlotView.PlotIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupPlotFilter>>(this.InitializeLookupPlot);
            // The equipment, third, harvest and supply lookups are all keyed through
            // ActionProdFactView's ProdFactIdProperty, each with the type arguments of its own
            // line and support types.
            LookupEquipmentModule.LookupEvents[ActionProdFactView<ActionEquipment, ActionEquipmentView, ActionSupportEquipment, ActionSupportEquipmentView>.ProdFactIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupEquipmentFilter>>(this.InitializeLookupEquipment);
            LookupPlotSurfaceKindModule.LookupEvents[ActionPlotView.PlotSurfaceIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupPlotSurfaceKindFilter>>(this.InitializeLookupPlotSurfaceKind);
            LookupThirdModule.LookupEvents[ActionProdFactView<ActionThird, ActionThirdView, ActionSupportThird, ActionSupportThirdView>.ProdFactIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupThirdFilter>>(this.InitializeLookupThird);
            LookupHarvestModule.LookupEvents[ActionProdFactView<ActionHarvest, ActionHarvestView, ActionSupportHarvest, ActionSupportHarvestView>.ProdFactIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupHarvestFilter>>(this.InitializeLookupHarvest);
            LookupUnitModule.LookupEvents[ActionHarvestView.UnitIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(this.InitializeLookupUnit);
            LookupMotivationModule.LookupEvents[ActionDescriptionView.MotivationIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupMotivationFilter>>(this.InitializeLookupMotivation);
            LookupBurryingModeModule.LookupEvents[ActionDescriptionView.BurryingModeIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupBurryingModeFilter>>(this.InitializeLookupBurryingMode);
            LookupBurryingDelayModule.LookupEvents[ActionDescriptionView.BurryingDelayIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupBurryingDelayFilter>>(this.InitializeLookupBurryingDelay);
            LookupSupplyModule.LookupEvents[ActionProdFactView<ActionSupply, ActionSupplyView, ActionSupportSupply, ActionSupportSupplyView>.ProdFactIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyFilter>>(this.InitializeLookupSupply);
            LookupActionSupplyTargetModule.LookupEvents[ActionSupplyView.ActionSupplyTargetIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupActionSupplyTargetFilter>>(this.InitializeLookupActionSupplyTarget);
            // The batch-number lookup is keyed by a property holding several ids, as are the
            // good-practice and finality lookups below.
            LookupSupplyBatchNumberModule.LookupEvents[ActionSupplyView.ActionSupplyBatchNumberIdsProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyBatchNumberFilter>>(this.InitializeLookupActionSupplyBatchNumbers);
            LookupServiceProviderModule.LookupEvents[ActionDescriptionView.AgronomistThirdIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupServiceProviderFilter>>(this.InitializeLookupAgronomistThirdId);
            LookupGoodPracticeModule.LookupEvents[CuadernoActionView.GoodPracticeIdsProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupGoodPracticeFilter>>(this.InitializeLookupGoodPractice);
            LookupFertilizerApplicationMethodModule.LookupEvents[ActionSupplyView.FertilizerApplicationMethodIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFertilizerApplicationMethodFilter>>(this.InitializeFertilizerApplicationMethod);
            // The phenological stage key comes from ActionSupportView closed over ActionPlot; its
            // handler is InitializePhenologicalStage below.
            LookupPhenologicalStageModule.LookupEvents[ActionSupportView<ActionPlot>.PhenologicalStageIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupPhenologicalStageFilter>>(this.InitializePhenologicalStage);
            LookupTreatmentOriginModule.LookupEvents[ActionSupplyView.TreatmentOriginIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupTreatmentOriginFilter>>(this.InitializeTreatmentOrigin);
            LookupEffluentTreatmentModule.LookupEvents[ActionSupplyView.EffluentTreatmentIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupEffluentTreatmentFilter>>(this.InitializeEffluentTreatment);
            // The supply view's producer id is filled by the external third lookup, with the
            // handler named InitializeFertilizerProducerMethod.
            LookupExternalThirdModule.LookupEvents[ActionSupplyView.ProducerIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupExternalThirdFilter>>(this.InitializeFertilizerProducerMethod);
            // The finality lookup has no dedicated handler; the generic InitializeFilterBase is
            // closed over LookupHarvestFinalityFilter to match the event's argument type.
            LookupHarvestFinalityModule.LookupEvents[ActionHarvestView.FinalityIdsProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupHarvestFinalityFilter>>(this.InitializeFilterBase<LookupHarvestFinalityFilter>);
        }

        /// <summary>
        /// Ajoute les notifiers
        /// </summary>
        private void AddNotifier()
        {
            // InstanceFor returns the notifier registered under the given description, typed by
            // its event-args class, and the module handler is added to its Notified event.
            base.InstanceFor<UINotifier<FarmLaborFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.FarmLaborFooterNotifierDescription).Notified += new EventHandler<FarmLaborFooterNotifierEventArgs>(this.Notified_FarmLaborFooter);
            base.InstanceFor<UINotifier<OperationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.OperationFooterNotifierDescription).Notified += new EventHandler<OperationFooterNotifierEventArgs>(this.Notified_OperationFooter);
            base.InstanceFor<UINotifier<BurryingModeFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.BurryingModeFooterNotifierDescription).Notified += new EventHandler<BurryingModeFooterNotifierEventArgs>(this.Notified_BurryingModeFooter);
            base.InstanceFor<UINotifier<BurryingDelayFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.BurryingDelayFooterNotifierDescription).Notified += new EventHandler<BurryingDelayFooterNotifierEventArgs>(this.Notified_BurryingDelayFooter);
            base.InstanceFor<UINotifier<EquipmentFooterNotifierEventArgs>>(EquipmentFooterNotifierDescriptions.EquipmentFooterNotifierDescription).Notified += new EventHandler<EquipmentFooterNotifierEventArgs>(this.Notified_EquipmentFooter);
            base.InstanceFor<UINotifier<MotivationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.MotivationFooterNotifierDescription).Notified += new EventHandler<MotivationFooterNotifierEventArgs>(this.Notified_MotivationFooter);
            base.InstanceFor<UINotifier<HarvestFooterNotifierEventArgs>>(HarvestFooterNotifierDescriptions.HarvestFooterNotifierDescription).Notified += new EventHandler<HarvestFooterNotifierEventArgs>(this.Notified_HarvestFooter);
            base.InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notified += new EventHandler<SupplyFooterNotifierEventArgs>(this.Notified_SupplyFooter);
            base.InstanceFor<UINotifier<UnitFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += new EventHandler<UnitFooterNotifierEventArgs>(this.Notified_UnitFooter);
            // The external third notifier is handled by InputActionModule_Notified, which has a
            // name unlike the other Notified_ handlers.
            base.InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += new EventHandler<ExternalThirdFooterNotifierEventArgs>(this.InputActionModule_Notified);
            // The action and plot settings notifiers come from SettingsNotifierDescriptions rather
            // than the footer description classes.
            base.InstanceFor<UINotifier<ActionSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.ActionSettingsNotifierDescription).Notified += new EventHandler<ActionSettingsNotifierEventArgs>(this.Notified_ActionSettings);
            base.InstanceFor<UINotifier<PlotSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.PlotSettingsNotifierDescription).Notified += new EventHandler<PlotSettingsNotifierEventArgs>(this.Notified_PlotSettings);
            // This notifier is typed with plain EventArgs, so HarvestInvoice_Notified receives no
            // data beyond the sender.
            base.InstanceFor<UINotifier<EventArgs>>(ActionHarvestChangedNotifierDescriptions.HarvestInvoiceDataChangedNotifierDescription).Notified += new EventHandler<EventArgs>(this.HarvestInvoice_Notified);
        }

        /// <summary>
        /// Sets HideAdvised on the action-status lookup's parameters. The advised status stays
        /// visible if IsCurrentActionAdvised is true, or if the current item's stored
        /// ActionStatusId equals ActionStatuses.Advised converted to int. Otherwise it is hidden.
        /// The first test is checked first, so the current item is read only when
        /// IsCurrentActionAdvised is false.
        /// </summary>
        private void InputActionModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupActionStatusFilter> e)
        {
            if (this.IsCurrentActionAdvised)
            {
                // IsCurrentActionAdvised alone is enough to keep the advised status visible, even
                // when there is no current item.
                e.Params.HideAdvised = false;
            }
            else if (base.CurrentItems != null && base.CurrentItems.CurrentItem != null && base.CurrentItems.CurrentItem.Entity.ActionDescription.ActionStatusId == Convert.ToInt32(ActionStatuses.Advised, CultureInfo.InvariantCulture))
            {
                // Reached when IsCurrentActionAdvised is false but the entity's ActionStatusId
                // equals the integer value of ActionStatuses.Advised. Because && short-circuits, a
                // null CurrentItems or CurrentItem stops the test before Entity is read.
                e.Params.HideAdvised = false;
            }
            else
            {
                // Default branch, also taken when there is no current item list or no current
                // item. For example, a new entry with IsCurrentActionAdvised false hides the
                // advised status.
                e.Params.HideAdvised = true;
            }
        }

        /// <summary>
        /// Chooses how the phenological stage lookup loads. Filter parameters take priority: with
        /// them, loading is Filtered and the criteria's string form becomes the filter value.
        /// Without them, only the Opening trigger sets Complete loading. Any other trigger without
        /// filter parameters leaves Params as it arrived.
        /// </summary>
        private void InitializePhenologicalStage(object sender, InitializeLookupModuleEventArgs<LookupPhenologicalStageFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filtered;
                // FilterValue is a string, so Criteria is passed through ToString and the lookup
                // receives that text rather than the criteria object.
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Opening)
            {
                // Opening without filter parameters asks for the full list. Other triggers reach
                // this branch only when FilterParams is null, and they set nothing.
                e.Params.LoadingLevel = LoadingLevel.Complete;
            }
        }
    }
}

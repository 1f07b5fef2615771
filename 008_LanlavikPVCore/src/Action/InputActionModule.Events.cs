using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Action = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Module de l'action
    /// </summary>
    public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
    {
        #region Init events

        /// <summary>
        /// Initialise les Event des rules
        /// </summary>
        private void InitEvents()
        {
            // Evènement lors du changement d'onglet du module Action
            CurrentTabControlIndexProperty.Changed += CurrentTabControlIndexProperty_Changed;

            // Methode héritée d'UIManager
            Manager.SaveExecuted += Manager_SaveExecuted;

            // Methode héritée d'UIManager
            Manager.AfterSaveExecuted += Manager_AfterSaveExecuted;

            // Methode héritée d'UIManager
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;

            // Defaults for a new action are set here, separately from the defaults of its plots,
            // product-factor lines and documents below.
            ActionView.ActionViewInstance.SetDefaultValues += ActionViewInstance_SetDefaultValues;

            // Defaults for each new plot line are kept apart from the action defaults.
            ActionPlotView.ActionPlotViewInstance.SetDefaultValues += ActionPlotViewInstance_SetDefaultValues;
            // Runs when a plot line instance is initialized, which is a separate event from the
            // defaults above.
            ActionPlotView.ActionPlotViewInstance.Initialized += ActionPlotViewInstance_Initialized;

            // Harvest, equipment, supply and third views each expose their own
            // ActionProdFactViewInstance. Each one gets its own default handler, so a new line of
            // one kind does not take the defaults of another.
            ActionHarvestView.ActionProdFactViewInstance.SetDefaultValues += ActionHarvestViewInstance_SetDefaultValues;
            ActionEquipmentView.ActionProdFactViewInstance.SetDefaultValues += ActionEquipementViewInstance_SetDefaultValues;
            ActionSupplyView.ActionProdFactViewInstance.SetDefaultValues += ActionSupplyViewInstance_SetDefaultValues;
            ActionThirdView.ActionProdFactViewInstance.SetDefaultValues += ActionThirdViewInstance_SetDefaultValues;
            // Documents use their own instance type, not the shared product-factor one.
            ActionDocumentView.ActionDocumentViewInstance.SetDefaultValues += ActionDocumentViewInstance_SetDefaultValues;

            // Evènement lors de la suppresion d'une sélection
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

            // Evènement lors de la suppresion d'une sélection qui a été émise
            CurrentItemsProperty.DeleteItems += CurrentItemsProperty_DeleteItems;

            // Evènement lorsque une sélection est validée
            CurrentItemsProperty.PreviewAddItem += CurrentItemsProperty_PreviewAddItem;

            // Referencement des évènements sur les props de la description 
            ActionDescriptionView.StartingDateProperty.Changed += StartingDateProperty_Changed;
            // Changing is raised before Changed. Registering both lets the pair see the previous
            // operation before the new one is applied.
            ActionDescriptionView.OperationIdProperty.Changing += OperationIdPropertyChanging;
            // Runs after OperationIdPropertyChanging for the same edit. Anything that handler
            // prepares is available here.
            ActionDescriptionView.OperationIdProperty.Changed += OperationIdPropertyChanged;
            // A duration change is handled apart from the starting date handler above.
            ActionDescriptionView.DurationProperty.Changed += DurationProperty_Changed;
            ActionDescriptionView.BurryingModeIdProperty.Changed += BurryingModeIdProperty_Changed;
            // The delay and the mode share one handler, so a change to either runs the same
            // update. Renaming or splitting that handler affects both properties.
            ActionDescriptionView.BurryingDelayIdProperty.Changed += BurryingModeIdProperty_Changed;
            // A change of status is followed here.
            ActionDescriptionView.ActionStatusIdProperty.Changed += ActionStatusIdProperty_Changed;
            // A change of agronomist is followed here.
            ActionDescriptionView.AgronomistThirdIdProperty.Changed += AgronomistThirdIdProperty_Changed;
            // Toggling the phyto diagnosis exclusion is followed here.
            ActionDescriptionView.IsDiagPhytoExcludedProperty.Changed += IsDiagPhytoExcludedProperty_Changed;

            // Referencement des évènements sur les props des parcelles du module Action
            ActionPlotView.PlotIdProperty.Changing += PlotIdProperty_Changing;
            // Paired with PlotIdProperty_Changing above, like the operation id, so the outgoing
            // plot can be handled before the new one takes effect.
            ActionPlotView.PlotIdProperty.Changed += PlotIdProperty_Changed;
            ActionPlotView.SupportIdProperty.Changing += SupportIdProperty_Changing;
            // Paired with SupportIdProperty_Changing, which sees the support value before it is
            // replaced.
            ActionPlotView.SupportIdProperty.Changed += SupportIdProperty_Changed;
            // A growth stage change on a plot line is followed here.
            ActionPlotView.GrowthStageIdProperty.Changed += GrowthStageIdProperty_Changed;
            ActionPlotView.WorkedSurfaceProperty.Changing += WorkedSurfaceProperty_Changing;
            // Paired with WorkedSurfaceProperty_Changing, so the surface can be checked before the
            // new value is kept.
            ActionPlotView.WorkedSurfaceProperty.Changed += WorkedSurfaceProperty_Changed;

            // Referencement des évènements sur les props des ==Materiels== du module Action
            ActionEquipmentView.ProdFactIdProperty.Changed += ProdFactId_ActionEquipment_Changed;

            // Referencement des évènements sur les props des ==Intervenants== du module Action
            ActionThirdView.ProdFactIdProperty.Changed += ProdFactId_ActionThird_Changed;

            // Referencement des évènements sur les props des ==Intrants== du module Action
            ActionSupplyView.ProdFactIdProperty.Changed += ProdFactIdActionSupplyChanged;
            // A change to Pmg on a supply line triggers its own update, apart from the product
            // change registered just above.
            ActionSupplyView.PmgProperty.Changed += PmgProperty_Changed;

            // Resynchro à opérer après une sélection de données (pour éviter l'exception liée aux arrays de l'objet ActionView.ActionEquipments)
            ActionView.ActionEquipmentsProperty.CurrentItemChange += ActionEquipmentsProperty_CurrentItemChange;

            // ATTENTION: FAUX REPONSE POSSIBLE : objet non référence dans une instance de l'objet
            ActionView.ActionHarvestsProperty.CurrentItemChange += ActionHarvestsProperty_CurrentItemChange;

            // ATTENTION: FAUX REPONSE POSSIBLE : objet non référence dans une instance de l'objet
            ActionView.ActionThirdsProperty.CurrentItemChange += ActionThirdsProperty_CurrentItemChange;

            // ATTENTION: FAUX REPONSE POSSIBLE : objet non référence dans une instance de l'objet
            ActionView.ActionSuppliesProperty.CurrentItemChange += ActionSuppliesProperty_CurrentItemChange;

            // Evènement lorsque la suppresion de la liste des intrants est émitte
            ActionView.ActionSuppliesProperty.DeleteItems += ActionSuppliesProperty_DeleteItems;

            // Evènement lorsque la suppresion de la liste des récoltes est émitte
            ActionView.ActionHarvestsProperty.DeleteItems += ActionHarvestsProperty_DeleteItems;

            // Evènement lors de la demande de suppresion de la liste des récoltes
            ActionView.ActionHarvestsProperty.DeleteRequestMessage += ActionHarvestsProperty_DeleteRequestMessage;

            // Evènement lorsque la valeur de la propriété de quantittité d'intervenant à la tâche est changée
            ActionSupportThirdView.PieceWorkQuantityProperty.Changed += Quantity_ActionSupportThird_Changed;

            // Evènement lorsque la valeur de la propriété de quantittité d'intrant est changée
            ActionSupportSupplyView.QuantityProperty.Changed += Quantity_ActionSupportSupply_Changed;

            // Evènement lorsque la propriété persistence de Support est changée
            ActionSupportSupplyView.PersistenceProperty.Changed += PersistenceProperty_Changed;

            // Méthode qui met à jour le template d'application du produit, lorsque le user saisi un dose volume
            ActionDescriptionView.DrenchVolumeProperty.Changed += DrenchVolumeProperty_Changed;

            // Evènement sur l'initialisation de ActionProdFactView permettant d'afficher les unités du produit lié à l'intrant
            // Ex: k_intrant:xxx
            ActionSupplyView.ActionProdFactViewInstance.Initialized += ActionProdFactViewInstance_Initialized;

            // Evènement lors de la modification de la propriété TargetID
            ActionSupplyView.ActionSupplyTargetIdProperty.Changed += ActionSupplyTargetIdProperty_Changed;

            // Evènement avant l'édition des instances
            ActionView.ActionViewInstance.PreviewEdit += ActionViewInstance_PreviewEdit;

            // Evènement sur la validation des instances
            ActionView.ActionViewInstance.Validating += ActionViewInstance_Validating;

            // Evènement lors de la suppresion de parcelles du module
            ActionView.ActionPlotsProperty.PreviewDeleteItems += ActionPlotsProperty_PreviewDeleteItems;

            // Evènement lors de la suppresion de parcelles du module
            ActionView.ActionPlotsProperty.DeleteItems += ActionPlotsProperty_DeleteItems;

            // Evènement lorsque une sélection est validée
            ActionView.ActionPlotsProperty.PreviewAddItem += ActionPlotsProperty_PreviewAddItem;

            // Evènement lorsque l'onglet parcelle est sélectionné
            ActionView.ActionPlotsProperty.LoadingValueOnVisible += ActionPlotsProperty_LoadingValueOnVisible;

            // Evènement lorsque l'ongglet matériel est sélectionné
            ActionView.ActionEquipmentsProperty.LoadingValueOnVisible += ActionEquipmentsProperty_LoadingValueOnVisible;

            // Evènement lorsque l'onglet intervenant est sélectionné
            ActionView.ActionThirdsProperty.LoadingValueOnVisible += ActionThirdsProperty_LoadingValueOnVisible;

            // Evènement lorsque l'onglet récolte est sélectionné
            ActionView.ActionHarvestsProperty.LoadingValueOnVisible += ActionHarvestsProperty_LoadingValueOnVisible;

            // Evènement lorsque l'onglet Summary est sélectionné
            ActionView.ActionSummaryProperty.LoadingValueOnVisible += ActionSummaryProperty_LoadingValueOnVisible;

            // Evènement lorsque l'onglet intrant est sélectionné
            ActionView.ActionSuppliesProperty.LoadingValueOnVisible += ActionSuppliesProperty_LoadingValueOnVisible;

            // Evènement lorsque l'onglet meteo est sélectionné
            ActionView.ActionWeatherProperty.LoadingValueOnVisible += ActionWeatherProperty_LoadingValueOnVisible;

            // Document values load only when that tab becomes visible, like the other tabs above.
            ActionView.ActionDocumentsProperty.LoadingValueOnVisible += ActionDocumentProperty_LoadingValueOnVisible;

            // Methode qui alimente les données de l'actions  supply lors de la domtlotion ou non d'elle
            ActionSupplyView.IsCollapsedProperty.Changed += IsCollapsedProperty_Changed;

            // Evènement sur le produit de récolte
            ActionHarvestView.ProdFactIdProperty.Changed += ProdFactId_ActionHarvest_Changed;

            // A change to the harvest unit is handled apart from the harvest product change, so
            // changing only the unit still triggers an update.
            ActionHarvestView.UnitIdProperty.Changed += UnitIdProperty_Changed;

            // Evènement sur la qauntité de récolte
            ActionSupportHarvestView.QuantityProperty.Changed += Quantity_ActionSupportHarvest_Changed;

            // Evènement lorsque l'action sélectionnée dans le module à changée
            CurrentItemsProperty.PreviewCurrentItemChange += CurrentItemsProperty_PreviewCurrentItemChange;

            // Evènement lorsque l'action sélectionnée dans le module à changée
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;

            // Evènement lorsque la collectionView de l'action change (changement de tri)
            CurrentItems.SortDescriptions.CollectionChanged += InputActionModuleCollectionChanged;

            // Raised on selection changes in the list of actions. This is separate from the
            // current-item change events registered just above.
            CurrentItems.SelectionChanged += CurrentItems_SelectionChanged;

            // Listens to the module's own property notifications, not to a view property.
            PropertyChanged += InputActionModule_PropertyChanged;

            // Posted to the synchronization context instead of called directly, so AddNotifier
            // runs only after InitEvents has returned and every handler above is attached. On the
            // WPF UI thread this is the dispatcher's context, so the call runs later on that same
            // thread.
            AsyncOperationManager.SynchronizationContext.Post(o => AddNotifier(), null);

            // Registered next to PreviewCommandCanExecute. That handler decides whether a command
            // is enabled, and this one runs before an enabled command executes.
            Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;

            // Temperature, hygrometry and three-day precipitation each have their own handler, so
            // each weather field can be updated on its own.
            ActionWeatherView.TemperatureProperty.Changed += TemperatureProperty_Changed;
            ActionWeatherView.HygrometryProperty.Changed += HygrometryProperty_Changed;
            ActionWeatherView.ThreeDaysPrecipitationProperty.Changed += ThreeDaysPrecipitationProperty_Changed;

            // Validation of the Cuaderno view is registered separately from
            // ActionViewInstance_Validating, so both validations run on their own instances.
            CuadernoActionView.CuadernoActionViewInstance.Validating += CuadernoActionViewInstance_Validating;
        }

        #endregion
    }
}

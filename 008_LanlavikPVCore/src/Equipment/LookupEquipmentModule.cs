using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Microsoft.Windows.Controls;
using Lanlavik.PV.Core.Equipment.InputEquipment;
using System.Linq;
using System;
using Lanlavik.PV.Common.Third.Farm;
using System.Windows;
using Lanlavik.Data.Query;
using System.Globalization;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// LookupModule de LookupEquipment
    /// </summary>
    public class LookupEquipmentModule : LookupModuleBase<LookupEquipmentModule, LookupEquipment, LookupEquipmentView, Guid,
                                                                     LookupEquipmentFilter, LookupEquipmentFilterView>
    {
        #region Commandes de l'entité

        /// <summary>
        /// Commande AddEquipment (Ajouter l'équipement)
        /// <para/>Description used by the UI Generator.
        /// <seealso cref="AddEquipmentCommandProperty"/> - <seealso cref="AddEquipmentCommandProperty_Execute"/>
        /// </summary>
        public ViewCommand AddEquipmentCommand => GetValue(AddEquipmentCommandProperty);

        /// <summary>
        ///  Défini la propriété de la commande.
        /// <seealso cref="AddEquipmentCommand"/>
        /// </summary>
        public static readonly ViewCommandProperty<LookupEquipmentModule> AddEquipmentCommandProperty =
            new ViewCommandProperty<LookupEquipmentModule>("AddEquipmentCommand", AddEquipmentCommandProperty_Execute);

        /// <summary>
        /// Ajouter l'équipement (dois recuperer la ferme, si pas affichage de la liste de ferme, fonction de Création
        /// </summary>
        /// <param name="sender">LookupEquipment module</param>
        /// <param name="e">The <see cref="ViewCommandExecutedEventArgs"/> instance containing the event data.</param>
        private static void AddEquipmentCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupEquipmentModule> e)
        {
            // Recuperer la parcelle (notifier) et controler QuickAdd ==> Si pas ok on revient en arrière. Sinon, on crée l'item(paramétré)
            var footerNotifierArg = new EquipmentFooterNotifierEventArgs();
            // The first notification only asks the listening footer whether an add is allowed and
            // which defaults to use; it may set CancelAdd, DefaultFilter, the farm group and the
            // lock flag.
            footerNotifierArg.NotifierLevel = FooterNotifierLevel.CanAdd;

            e.EntityView.InstanceFor<UINotifier<EquipmentFooterNotifierEventArgs>>(EquipmentFooterNotifierDescriptions.EquipmentFooterNotifierDescription).Notify(footerNotifierArg);
            if (!footerNotifierArg.CancelAdd)
            {
                // The new equipment is created in its own module; the maintenance tab is hidden
                // because the item has not been saved yet.
                var inputEquipmentModule = new InputEquipmentModule();
                inputEquipmentModule.EquipmentDefaultFilterSettings = footerNotifierArg.DefaultFilter;
                inputEquipmentModule.Mode = EquipmentMode.Creation;
                inputEquipmentModule.ShowMaintenanceTabItem = false;

                // Reads HarvestYearId from DefaultFilter, so the notifier has to supply
                // DefaultFilter whenever it does not cancel the add.
                inputEquipmentModule.CurrentHarvestYearId = inputEquipmentModule.EquipmentDefaultFilterSettings.HarvestYearId;
                // Add() has to run before CurrentItem is used below, since it creates the item
                // that the farm group is written to.
                inputEquipmentModule.CurrentItems.Add();

                // An empty farm group id leaves the new item's own default unchanged.
                if (!footerNotifierArg.CurrentFarmGroupId.IsNullOrEmpty())
                {
                    inputEquipmentModule.CurrentItems.CurrentItem.FarmGroupId = footerNotifierArg.CurrentFarmGroupId;
                }

                if (footerNotifierArg.LockFarmGroup)
                {
                    inputEquipmentModule.LockFarmGroup = true;
                }

                var editControl = new InputEquipmentDetailControl();
                editControl.DataContext = inputEquipmentModule.CurrentItems;

                var labelPlotName = ApplicationResources.Instance.GetString("Core.Equipment.InputEquipmentForm.NewEquipmentTitle");

                var modalDialog = new UIModalForm(inputEquipmentModule, editControl, labelPlotName);
                // An empty Id after OK means the item was never saved, so nothing is selected and
                // the list is not refreshed.
                if (modalDialog.ShowDialog() == DialogResult.OK
                    && inputEquipmentModule.CurrentItems.CurrentItem.Id != Guid.Empty)
                {
                    footerNotifierArg.NotifierLevel = FooterNotifierLevel.Added;
                    footerNotifierArg.AddedEntityId = inputEquipmentModule.CurrentItems.CurrentItem.Id;

                    // The provider cache is cleared first so the reloaded list already holds the
                    // new equipment by the time the second notification asks for it to be
                    // selected.
                    e.EntityView.InstanceFor<LookupEquipmentDataProvider>
                                (LookupEquipmentDataProvider.Description).Invalidate();

                    // The second notification, at level Added with AddedEntityId set, lets the
                    // footer select the saved equipment.
                    e.EntityView.InstanceFor<UINotifier<EquipmentFooterNotifierEventArgs>>(EquipmentFooterNotifierDescriptions.EquipmentFooterNotifierDescription).Notify(footerNotifierArg);
                }
            }
        }

        #endregion

        #region Propriétés virtuelles

        /// <summary>
        /// Propriété du type de droit surchargé du nom de société
        /// </summary>
        public static readonly ViewValueProperty<UILookupModuleEntity<LookupEquipment, LookupEquipmentFilter>, LookupEquipmentModule, RightType> CompanyNameOverrideRightTypeProperty =
            new ViewValueProperty<UILookupModuleEntity<LookupEquipment, LookupEquipmentFilter>, LookupEquipmentModule, RightType>("CompanyNameOverrideRightType", RightType.ViewAccess);

        /// <summary>
        /// CompanyNameOverrideRightType : type de droit surchargé du nom de société, repris du filtre au chargement.
        /// </summary>
        public RightType CompanyNameOverrideRightType
        {

            // Set from the filter on every load; ViewAccess is the default until the first load.
            get { return GetValue(CompanyNameOverrideRightTypeProperty); }
            set { SetValue(CompanyNameOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Propriété du Type de Droit à Ajouter d'un Equipement
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            // Asks the footer through a notification each time it is read, so the result can
            // change with the context the footer is in.
            get
            {
                var footerNotifierArg = new EquipmentFooterNotifierEventArgs();
                footerNotifierArg.NotifierLevel = FooterNotifierLevel.IsCreation;

                this.InstanceFor<UINotifier<EquipmentFooterNotifierEventArgs>>(EquipmentFooterNotifierDescriptions.EquipmentFooterNotifierDescription).Notify(footerNotifierArg);

                // Both the footer's CanExecute and creation rights on function "30" are needed;
                // failing either one falls back to view access only.
                if (footerNotifierArg.CanExecute &&
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "30"))
                {
                    return Rights.RightType.CreationAccess;
                }
                return Rights.RightType.ViewAccess;
            }
        }

        /// <summary>
        /// Libellé de l'entête des groupes de fermes
        /// </summary>
        public string FarmGroupLabel
        {
            get
            {
                return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance,
                                                                  "30").FarmGroupHeaderLabel;
            }
        }

        /// <summary>
        /// Obtient ou défini le type de droit du groupe de fermes à surcharger
        /// </summary>
        public RightType FarmGroupOverrideRightType
        {
            get
            {
                // Selection modes always force view access on the farm group, whatever the user's
                // rights.
                if (Params.InputKind == InputKinds.Selection ||
                    Params.InputKind == InputKinds.MultipleSelection)
                {
                    return RightType.ViewAccess;
                }

                return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance,
                                                                  "30").FarmGroupRightType;
            }
        }

        private List<Guid> _farmGroupIdsToDisplay;

        /// <summary>
        /// Obtient les groupes de fermes à afficher
        /// </summary>
        private List<Guid> FarmGroupIdsToDisplay
        {
            get
            {
                // Built once from Params.FarmGroupIds as they stood when first read, and kept as
                // the reference set for ClearFilters; null ids give an empty list.
                if (_farmGroupIdsToDisplay == null)
                {
                    _farmGroupIdsToDisplay = Params.FarmGroupIds != null ? Params.FarmGroupIds.ToList() : new List<Guid>();
                }
                return _farmGroupIdsToDisplay;
            }
        }

        /// <summary>
        /// Obtient ou défini la visibilité du filtre de recherche
        /// </summary>
        public Visibility FilterVisibility
        {
            get
            {
                if (Params.IsFilterShown.HasValue && Params.IsFilterShown.Value)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="LookupEquipmentModule"/>.
        /// </summary>
        public LookupEquipmentModule()
        {
            // The handlers are hooked up in the constructor so they are in place before the first
            // Initialize fires.
            ItemsProperty.Created += ItemsProperty_Created;
            // The event is keyed on the filter view's FarmGroupIds property, so only the farm
            // group lookup for that property receives these settings.
            LookupFarmGroupModule.LookupEvents[LookupEquipmentFilterView.FarmGroupIdsProperty].Initialize += LookupEquipmentModule_Initialize;


        }

        /// <summary>
        /// Positionne la liste sur le premier élément lorsqu'aucune clé n'est sélectionnée
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void ItemsProperty_Created(object sender, ListPropertyEventArgs<LookupEquipmentView> e)
        {
            // Selects the first row only when no key is already selected, so a preset selection is
            // not overwritten.
            if (SelectedKeys == null || !SelectedKeys.Any())
            {
                Items.MoveCurrentToFirst();
            }
        }

        /// <summary>
        /// Obtient toutes les entités du LookupEquipment
        /// </summary>
        protected override IEnumerable<LookupEquipment> LoadEntities()
        {
            // StopWait runs only if GetEntities returns; an exception thrown from it would leave
            // the hourglass running.
            Hourglass.StartWait();

            if (Params.Entity != null)
            {
                // The override right comes from the filter entity, but the load itself uses
                // Params.UpdatingEntity.
                CompanyNameOverrideRightType = Params.Entity.CompanyNameOverrideRightType;
            }

            BusinessResult businessResult;
            var result = InstanceFor<LookupEquipmentDataProvider>
                            (LookupEquipmentDataProvider.Description)
                            .GetEntities(Params.UpdatingEntity, out businessResult);

            Hourglass.StopWait();

            // Only violations raise an error, so a result that carries warnings alone still
            // returns its entities.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return result;
        }

        /// <summary>
        /// Convertit une clé en une instance de l'entité LookupEquipment
        /// </summary>
        /// <param name="key">Clé de l'entité</param>
        /// <returns>Entité LookupEquipment</returns>
        protected override LookupEquipment KeyToEntity(Guid key)
        {
            return InstanceFor<LookupEquipmentDataProvider>
                   (LookupEquipmentDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Convertit un LookupEquipmentView en un texte descriptif dans le contexte du module
        /// </summary>
        /// <param name="view">LookupEquipmentView à convertir</param>
        /// <returns>Texte descriptif du LookupEquipmentView</returns>
        protected override string ViewToText(LookupEquipmentView view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Filtre toutes les entités du LookupEquipment en fonction des critères passées en paramètre
        /// </summary>
        /// <param name="param">Critères de filtre</param>
        /// <param name="options">Options de filtre</param>
        /// <param name="autocompletion">Texte d'autocompletion optionnel</param>
        /// <returns>Enumerable de LookupEquipmentView</returns>
        protected override IEnumerable<LookupEquipmentView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            if (SelectionMode == DataGridSelectionMode.Extended)
            {
                // In extended (multiple) selection, a CountMax of 0 is passed with no error
                // messages.
                param.CountMax = 0;
                options.WithErrorMessage = false;
            }
            else
            {
                // Error messages are shown only once the criteria text reaches
                // FilterValueMinLength; for example, with a minimum of 3, typing "ab" shows none.
                // Without Params.Entity, as allowed in LoadEntities, no minimum length applies.
                options.WithErrorMessage = Params.Entity == null || Convert.ToString(param.Criteria, CultureInfo.CurrentCulture).Length >= Params.Entity.FilterValueMinLength;
            }

            return base.Filter(param, options, out autocompletion);
        }

        /// <summary>
        /// Clears the filters.
        /// </summary>
        public override void ClearFilters()
        {
            // Restores the farm groups captured at the first read, as a copy so that later edits
            // to Params do not change the saved set.
            Params.FarmGroupIds = FarmGroupIdsToDisplay.ToList();
            Params.EquipmentKindKinds = default(EquipmentKindKinds);
        }

        /// <summary>
        /// Reinitialise le module avec les trigger de type refresh ou Load
        /// </summary>
        /// <param name="trigger"><cref>Trigger</cref> for module initialization.</param>
        /// <param name="param">Paramètre optionnel pour l'initialisation du module selon le trigger</param>
        protected override void OnInitialize(InitializeTrigger trigger, ref object param)
        {
            base.OnInitialize(trigger, ref param);
            // Cleared after the base initialisation, so the next read captures the farm groups
            // from the new Params.
            _farmGroupIdsToDisplay = null;
        }

        /// <summary>
        /// Sélectionne les FarmGroupIds
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="InitializeLookupModuleEventArgs"/> instance containing the event data</param>
        private void LookupEquipmentModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            // Fonction appelée lors du premier Initialize, lorsque le module Iframe est "instantié", il ne doit pas filtrer
            if (e.FilterParams != null)
            {
                // When filter parameters are present, the farm group lookup loads at minimum level
                // with no filter value.
                e.Params.LoadingLevel = LoadingLevel.Minimum;
                e.Params.FilterValue = string.Empty;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                // On Load, the current farm groups are preselected, and loading is limited to the
                // groups captured for display.
                e.Params.LoadingLevel = LoadingLevel.AllLevel;
                e.Params.SelectedKeys = new HashSet<Guid>(Params.FarmGroupIds ?? new List<Guid>());
                e.Params.IdsToLoad = new HashSet<Guid>(FarmGroupIdsToDisplay);
            }
        }
    }
}

/*
 * Drives the other-supply business filter. It loads the user's saved filter settings from the
 * settings service, feeds the supply-kind lookup, and saves or resets the settings. A
 * default-filter-settings module is created in the constructor. Its FilterChanged event passes new
 * farm-group defaults to DefaultFilterSettingsChanged, which clears the cached lookup data and the
 * selected kinds. Within this class, LoadFilter is where CurrentEntity is built from those
 * defaults. The lookup initializer and DefaultFilterSettingsChanged then read and write that
 * entity.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.OtherSupply.OtherSupplyBusinessFilter;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Supply.OtherSupply {
    /// <summary>
    /// Module sur les autres produits.
    /// </summary>
    public class OtherSupplyBusinessFilterModule : UIItemModule<OtherSupplyFilter, OtherSupplyFilterView>, IBusinessFilterModule {

        #region Properties

        #region DefaultFilterSettingsModule

        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        #endregion

        #region Module

        public DisplayDataMode CurrentDisplayDataMode { get; set; }

        public IPVModule HostModule { get; set; }

        /// <summary>
        /// Liveness is taken from the host, which must be an InputOtherSupplyModule for this to
        /// return a value.
        /// </summary>
        public override bool IsAlive {
            get {
                var inputOtherSupplyModule = HostModule as InputOtherSupplyModule;
                return inputOtherSupplyModule.IsAlive;
            }
        }

        #endregion

        #endregion

        #region Constructors

        public OtherSupplyBusinessFilterModule()
            : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly) {

            // The lookup's events are found through the OtherSupplyKinds descriptor, so this
            // handler runs only for the supply-kind selector of this filter.
            var otherSupplyKindsEvent = LookupSupplyKindModule.LookupEvents[OtherSupplyFilterSettingsView.OtherSupplyKindsProperty];
            otherSupplyKindsEvent.Initialize += InitializeLookupSupplyKind;

            // The defaults module is built with null and listened to right away, so that a change
            // in default filter settings resets this filter.
            DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(null);
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
        }

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e) {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }


        #endregion

        #region Methods

        #region Private

        #region Initialize

        #region LookupSupplyKind

        /// <summary>
        /// Initialise un membre de la lookup Supply à partir d'un identifiant.
        /// </summary>
        /// <param name="sender">L'évènement est levé par un lookup.</param>
        /// <param name="e">Contient le texte rentré dans le lookup, ainsi que l'identifiant du membre à afficher.</param>
        private void InitializeLookupSupplyKind(object sender, InitializeLookupModuleEventArgs<LookupSupplyKindFilter> e) {
            // Two cases. When the user types (FilterParams is set), a base grid is loaded and
            // filtered on the typed text. On a selection trigger, only the selected lines are
            // loaded. The current kind ids are copied into a set, so [3, 3, 5] becomes keys {3,
            // 5}. A null list leaves SelectedKeys untouched.
            if (e.FilterParams != null) {
                e.Params.LoadingLevel = LoadingLevel.BaseLookupGrid;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            } else if (e.CurrentTrigger == InitializeTrigger.Select) {
                e.Params.LoadingLevel = LoadingLevel.SelectedLines;
                if (CurrentEntity.OtherFilterSettings.OtherSupplyKinds != null) {
                    e.Params.SelectedKeys = new HashSet<int>(CurrentEntity.OtherFilterSettings.OtherSupplyKinds);
                }
            }

            // These restrictions apply in every case. Only kinds of the Other category that are
            // used by some other supply are offered, limited to the farm groups in the default
            // filter settings.
            e.Params.SupplyCategories = SupplyCategories.Other;
            e.Params.OnlyUsedSupplyKindsInOtherSupply = true;

            e.Params.FarmGroupIds = CurrentEntity.DefaultFilterSettings.FarmGroupIds.ToList();
        }
        #endregion

        #endregion

        #endregion

        #region Protected
        
        #endregion

        #region Public

        #region ClearFilter

        /// <summary>
        /// Réinitialise le filtre avec son comportement par défaut.
        /// </summary>
        public void ClearFilter() {
            BusinessResult businessResult;
            // Loads the user-level saved filter from the settings service again, replacing the
            // current settings. The result is assigned before the business result is passed on.
            var otherSupplyFilter = ServiceProviderHelper<ISettingsService>.Instance.LoadOtherSupplyFilter(PVContextLevel.User, out businessResult);
            CurrentEntity.OtherFilterSettings = otherSupplyFilter;
            ThrowBusinessResult(businessResult);
        }
        #endregion

        #region DefaultFilterSettingsChanged

        /// <summary>
        /// On met à jour les valeurs par défaut du filtre selon que le filtre a changé.
        /// </summary>
        /// <param name="defaultFilterSettings">Les paramètres par défaut qui ont changé.</param>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings) {
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
            // The cached supply-kind data depends on the farm groups that were just replaced, so
            // it is cleared so the lookup loads again. Kinds chosen under the old farm groups are
            // removed for the same reason.
            InstanceFor<LookupSupplyKindDataProvider>(LookupSupplyKindDataProvider.ContextDescription).Clear();
            if (CurrentItem.OtherFilterSettings.OtherSupplyKinds != null &&
                CurrentItem.OtherFilterSettings.OtherSupplyKinds.Any()) {
                CurrentItem.OtherFilterSettings.OtherSupplyKinds.Clear();
            }
        }
        #endregion

        #region LoadFilter

        /// <summary>
        /// Récupère le configuration de filtre des autres produits de l'utilisateur.
        /// </summary>
        public void LoadFilter() {
            // A new filter entity is built around the current defaults. Its settings are then
            // filled from the user-level settings stored by the service.
            CurrentEntity = new OtherSupplyFilter {
                DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity
            };
            BusinessResult businessResult;
            var otherSupplyFilter = ServiceProviderHelper<ISettingsService>.Instance.LoadOtherSupplyFilter(PVContextLevel.User, out businessResult);
            CurrentEntity.OtherFilterSettings = otherSupplyFilter;
            ThrowBusinessResult(businessResult);
        }
        #endregion

        #region SaveFilter

        /// <summary>
        /// Enregistre le filtre.
        /// </summary>
        public void SaveFilter() {
            BusinessResult businessResult;
            // Saves the settings of the entity being edited (UpdatingEntity) at user level. Unlike
            // loading, the result is passed to ThrowBusinessResult only when it has violations.
            ServiceProviderHelper<ISettingsService>.Instance.SaveOtherSupplyFilter(CurrentItem.UpdatingEntity.OtherFilterSettings, PVContextLevel.User, out businessResult);
            if (businessResult.HasViolations()) {
                ThrowBusinessResult(businessResult);
            }
        }
        #endregion

        #endregion

        #endregion
    }
}

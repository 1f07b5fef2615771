/*
 * Edits the map display preferences, MapSettings shown through MapSettingsView, for the current
 * setting mode. The constructor loads the settings, then hooks saving, grid-size validation and
 * the spatial reference system lookup. LoadData fetches the settings from the settings service and
 * preloads the selected SRS. DistanceLookupUnit lazily resolves the user's distance unit, whose
 * Conversion factor sets the grid-size range checked during validation. Saving goes through the
 * settings service, and only a save without errors refreshes SettingsManager and notifies the
 * other screens.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Core.Settings.InputMapSettings;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Common.Lookup;
using System.Linq.Expressions;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Windows;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Module de saisie des préférences d'affichage de la carte.
    /// </summary>
    public class InputMapSettingsModule : UIItemModule<MapSettings, MapSettingsView>
    {

        #region Champs privés
        /// <summary>
        /// Cached distance unit, filled on the first read of DistanceLookupUnit and not refreshed
        /// afterwards, so a later change of the distance unit setting is not seen by this instance.
        /// </summary>
        private LookupUnit _distanceLookupUnit = null;
        #endregion

        #region Propriétés
        /// <summary>
        /// Symbole de l'unité de distance.
        /// </summary>
        public string UnitSymbol { get { return this.DistanceLookupUnit.Symbol; } }

        /// <summary>
        /// Paramètres concernant les unités.
        /// </summary>
        public static UnitSettings UnitSettings
        {
            get
            {
                // Read anew from SettingsManager on each access.
                return SettingsManager.GetSettings<UnitSettings>();
            }
        }

        /// <summary>
        /// Unité de distance.
        /// </summary>
        public LookupUnit DistanceLookupUnit
        {
            get
            {
                // Returns null without querying when no unit settings are available; otherwise it
                // first tries provider.GetEntity with the stored distance unit id.
                if (_distanceLookupUnit == null && UnitSettings != null)
                {
                    LookupUnitDataProvider provider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
                    System.Guid distanceUnitId = UnitSettings.DistanceUnitId;
                    _distanceLookupUnit = provider.GetEntity(distanceUnitId);

                    // If GetEntity returned nothing, the unit is requested by id at Code level
                    // through GetEntities and then looked up again; the field can still be null
                    // after this.
                    if (_distanceLookupUnit == null)
                    {
                        BusinessResult result;
                        provider.GetEntities(new LookupUnitFilter { IdsToLoad = new System.Collections.Generic.HashSet<System.Guid> { UnitSettings.DistanceUnitId }, LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Code }, out result);
                        _distanceLookupUnit = provider.GetEntity(distanceUnitId);
                    }
                }

                return _distanceLookupUnit;
            }
        }
        #endregion

        #region Constructeur
        public InputMapSettingsModule()
        {
            // Data is loaded before the handlers are attached, so CurrentEntity is set by the time
            // any save or validation runs.
            this.LoadData();
            this.Manager.SaveExecuted += new System.EventHandler<Lanlavik.Windows.Data.ExecutedEventArgs>(Manager_SaveExecuted);
            // Validation is hooked on the static SettingsBaseViewInstance for MapSettings, so the
            // grid-size check adds to that view's validation result.
            SettingsBaseView<MapSettings>.SettingsBaseViewInstance.Validating += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<MapSettings, SettingsBaseView<MapSettings>>>(this.SettingsBaseViewInstance_Validating);
            // The SRS lookup bound to the domain settings' SpatialRefSystemId property is shaped
            // by InputMapSettingsModule_Initialize.
            UILookupModuleBase<LookupSrsModule, LookupSrs, EntityViewBase<LookupSrs>, System.Int32, LookupSrsFilter, EntityViewBase<LookupSrsFilter>>.LookupEvents[MapDomainSettingsView.SpatialRefSystemIdProperty].Initialize += new System.EventHandler<Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<LookupSrsFilter>>(InputMapSettingsModule_Initialize);
        }

        void InputMapSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSrsFilter> e)
        {
            // Acts only when filter parameters are supplied or the trigger is FilterContent; in
            // other initializations the lookup parameters are left unchanged.
            if (e.FilterParams != null || e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.FilterContent)
            {
                // le currentItem peut être NULL en fermant le module
                if (CurrentItem != null)
                {
                    e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Mask; // ce Loading Level ne permet pas de récupérer les GeoSystems
                    // The managed country is the solution's id read through
                    // FunctionManagerClientHelper and cast to the ManagedCountry enum.
                    e.Params.ManagedCountry = (ManagedCountry)FunctionManagerClientHelper.GetSolutionManagedCountryId(FunctionManager.Instance);
                    e.Params.IsGeoSystemNeeded = false;
                }
            }
        }
        #endregion

        #region Calcul taille de grille minimum et maximum de la carte
        /// <summary>
        /// Calcul la convertion de la taille minimum de la grille
        /// </summary>
        public double MinGridSizeConvert
        {
            get
            {
                // Lower bound is 1 divided by the distance unit's Conversion; a Conversion of 0.5
                // gives 2.
                return (double)(1 / this.DistanceLookupUnit.Conversion);
            }
        }

        /// <summary>
        /// Calcul la convertion de la taille maximum de la grille
        /// </summary>
        public double MaxGridSizeConvert
        {
            get
            {
                // Same formula with 10000 as the base, so a Conversion of 0.5 gives 20000; both
                // bounds depend on the distance unit.
                return (double)(10000 / this.DistanceLookupUnit.Conversion);
            }
        }

        #endregion

        #region Methodes privées
        
        /// <summary>
        /// Evènement lors de l'appel a la méthode Validating
        /// </summary>
        void SettingsBaseViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<MapSettings, SettingsBaseView<MapSettings>> e) 
        {
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();

            // The range is enforced only when IsGridVisible.Value is non-zero; a GridSizeConvert
            // below the minimum or above the maximum is an error, and values equal to a bound
            // pass.
            if ((e.EntityView as MapSettingsView).MapUserSettings.IsGridVisible.Value != 0 && ((e.EntityView as MapSettingsView).MapUserSettings.GridSizeConvert < MinGridSizeConvert || (e.EntityView as MapSettingsView).MapUserSettings.GridSizeConvert > MaxGridSizeConvert))
            {
                // The message rounds the bounds outward, minimum floored and maximum ceiled, and
                // formats them in the current culture, so 2.5 and 3333.3 appear as 2 and 3334; the
                // error is attached to CurrentItem.MapUserSettings.GridSize.
                result.AddError(() => CurrentItem.MapUserSettings.GridSize, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.Consistency,
                    "Core.Settings.InputMapSettingsForm.GridSizeError", 
                    ((int)Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Floor, MinGridSizeConvert, 0)).ToString(CultureInfo.CurrentCulture),
                    ((int)Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Ceiling, MaxGridSizeConvert, 0)).ToString(CultureInfo.CurrentCulture));
            }
        
            // The local result is merged into e.BusinessResult only when it holds an error;
            // otherwise e.BusinessResult is left untouched.
            if(result.HasViolations())
            {
                e.BusinessResult.Merge(result);
            }
        }

        /// <summary>
        /// Chargement des données du module.
        /// </summary>
        public void LoadData()
        {
            Lanlavik.Data.BusinessResult provider1Result = new BusinessResult();
            Lanlavik.Data.BusinessResult provider2Result = new BusinessResult();

            // Settings are read for the current setting mode; provider1Result gathers the errors
            // of every step and is raised once at the end.
            this.CurrentEntity = ServiceProviderHelper<ISettingsService>.Instance.LoadMap(PVContextManager.CurrentSettingMode, out provider1Result);

            provider1Result.Merge(provider2Result);

            // Without map settings (or their domain part) from LoadMap there is no SRS to preload.
            if (this.CurrentEntity?.MapDomainSettings != null)
            {
                // Loads only the selected SRS id, at Code level and without geo systems.
                LookupSrsFilter lookupSrsFilter = new LookupSrsFilter { IdsToLoad = new System.Collections.Generic.HashSet<int> { this.CurrentEntity.MapDomainSettings.SpatialRefSystemId }, LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Code, IsGeoSystemNeeded = false };

                this.InstanceFor<LookupSrsDataProvider>().GetEntities(lookupSrsFilter, out provider2Result);

                provider1Result.Merge(provider2Result);
            }

            // A missing entity is replaced by a new MapSettings before errors are raised, so
            // CurrentEntity is non-null even when ThrowBusinessResult reports a failure.
            if (this.CurrentEntity == null)
            {
                this.CurrentEntity = new MapSettings();
            }

            this.ThrowBusinessResult(provider1Result);
        }

        /// <summary>
        /// Evènement de sauvegarde de la vue.
        /// </summary>
        private void Manager_SaveExecuted(object sender, Lanlavik.Windows.Data.ExecutedEventArgs e)
        {
            Lanlavik.Data.BusinessResult result;

            // Saved with the same setting mode that LoadData reads from.
            ServiceProviderHelper<ISettingsService>.Instance.SaveMap(this.CurrentEntity, PVContextManager.CurrentSettingMode, out result);

            // Thrown first, so a failed save neither updates the cache nor notifies the screens.
            this.ThrowBusinessResult(result);

            // Notifier les ecrans que les settings ont changé. L'ecran carto met à jour ses zoombar et échelle.
            InputMapSettingsNotifierEventArgs notifierEventArgs = new InputMapSettingsNotifierEventArgs { Settings = this.CurrentEntity };

            SettingsManager.UpdateSettings(this.CurrentEntity);

            // Listeners of the map-settings notifier receive the saved entity itself.
            InstanceFor<UINotifier<InputMapSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.InputMapSettingsNotifierDescription).Notify(notifierEventArgs);
        }
        #endregion
    }
}

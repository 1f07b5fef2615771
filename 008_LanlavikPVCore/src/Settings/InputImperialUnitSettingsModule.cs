/*
 * Edits the user's unit preferences, a UnitSettings entity shown through UnitSettingsView, and
 * saves them at user level. The constructor hooks the save command and four unit lookups. Each
 * lookup handler narrows its filter to one unit kind, with standard usage and public visibility.
 * LoadData must run to fill CurrentEntity: it asks the lookup provider for imperial-only units,
 * and only if that call reports no violations does it take the settings from SettingsManager. On
 * save the entity goes to the settings service and SettingsManager is refreshed; listeners are
 * notified unless the service reported violations, in which case the save is marked as failed.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings.InputUnitSettings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;


namespace Lanlavik.PV.Core.Settings
{
    public class InputImperialUnitSettingsModule : Lanlavik.Windows.Data.UIItemModule<Lanlavik.PV.Common.Settings.UnitSettings, Lanlavik.PV.Core.Settings.InputUnitSettings.UnitSettingsView>
    {
        public InputImperialUnitSettingsModule()
        {
            // Persisting the entity happens in Manager_SaveExecuted, which reports failure back to
            // the manager through e.Success.
            this.Manager.SaveExecuted += new System.EventHandler<Lanlavik.Windows.Data.ExecutedEventArgs>(this.Manager_SaveExecuted);
            // LookupEvents is reached through the generic lookup module type and keyed by a view
            // property, so each handler only shapes the lookup bound to that one unit field; the
            // four registrations differ only in property and handler.
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, System.Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>.LookupEvents[UnitSettingsView.DistanceUnitIdProperty].Initialize += new System.EventHandler<Lanlavik.Windows.Lookups.InitializeLookupModuleEventArgs<LookupUnitFilter>>(this.InitializeLookupDistanceUnit);
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, System.Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>.LookupEvents[UnitSettingsView.SprayVolumeUnitIdProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(this.InitializeLookupSprayVolumeUnit);
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, System.Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>.LookupEvents[UnitSettingsView.PMGUnitIdProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(this.InitializeLookupPMGUnit);
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, System.Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>.LookupEvents[UnitSettingsView.SowingDensityUnitIdProperty].Initialize += new System.EventHandler<InitializeLookupModuleEventArgs<LookupUnitFilter>>(this.InitializeLookupSowingDensityUnit);
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            Lanlavik.Data.BusinessResult result;

            // Saved at PVContextLevel.User, whereas the map settings module saves with
            // PVContextManager.CurrentSettingMode.
            ServiceProviderHelper<ISettingsService>.Instance.SaveUnit(this.CurrentEntity, PVContextLevel.User, out result);

            SettingsManager.UpdateSettings(this.CurrentEntity);

            // With violations, e.Success becomes false and the method returns before notifying, so
            // other screens only hear of settings the service accepted.
            if (result.HasViolations())
            {
                e.Success = false;
                return;
            }

            UnitSettingsNotifierEventArgs notifierEventArgs = new UnitSettingsNotifierEventArgs { Settings = this.CurrentEntity };
            
            // Subscribers of the unit-settings notifier receive the same entity instance that was
            // just saved.
            InstanceFor<UINotifier<UnitSettingsNotifierEventArgs>>(SettingsNotifierDescriptions.UnitSettingsNotifierDescription).Notify(notifierEventArgs);
        }

        /// <summary>
        /// Restricts the distance lookup to distance units; the other three handlers repeat this
        /// shape with a different UnitKinds value.
        /// </summary>
        private void InitializeLookupDistanceUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            e.Params.UnitKinds = UnitKinds.Distance;

            e.Params.UnitUsageKinds = UnitUsageKinds.Standard;

            e.Params.UnitVisibility = UnitVisibilityKind.Public;
            
            // When FilterParams is supplied, its criteria text becomes the filter value and units
            // are loaded at Description level; without it only the kind, usage and visibility
            // filters apply.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Description;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
        }

        private void InitializeLookupSprayVolumeUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            e.Params.UnitKinds = UnitKinds.Volume;

            e.Params.UnitUsageKinds = UnitUsageKinds.Standard;

            e.Params.UnitVisibility = UnitVisibilityKind.Public;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Description;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
        }

        /// <summary>
        /// The PMG unit lookup is limited to mass units.
        /// </summary>
        private void InitializeLookupPMGUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            e.Params.UnitKinds = UnitKinds.Mass;

            e.Params.UnitUsageKinds = UnitUsageKinds.Standard;

            e.Params.UnitVisibility = UnitVisibilityKind.Public;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Description;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
        }

        private void InitializeLookupSowingDensityUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // Sowing density is matched against volumetric-density units.
            e.Params.UnitKinds = UnitKinds.VolumetricDensity;

            e.Params.UnitUsageKinds = UnitUsageKinds.Standard;

            e.Params.UnitVisibility = UnitVisibilityKind.Public;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Description;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
        }

        public void LoadData()
        {
            Lanlavik.Data.BusinessResult businessResult;

            // Read before the provider call but assigned to CurrentEntity only if that call
            // succeeds.
            UnitSettings unitSettings = SettingsManager.GetSettings<UnitSettings>();

            LookupUnitDataProvider provider = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);

            // Requests public units of usage ImperialOnly with UnitKinds.None at Mask level; only
            // the business result of this call is examined below.
            LookupUnitFilter filter = new LookupUnitFilter 
                { 
                    UnitUsageKinds = UnitUsageKinds.ImperialOnly, 
                    UnitVisibility = UnitVisibilityKind.Public, 
                    UnitKinds = UnitKinds.None, 
                    LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Mask 
                };

            provider.GetEntities(filter, out businessResult);

            if (businessResult.HasViolations())
            {
                // On violations the error is raised through ThrowBusinessResult and CurrentEntity
                // keeps its previous value.
                this.ThrowBusinessResult(businessResult);
            }
            else
            {
                this.CurrentEntity = unitSettings;
            }

        }
    }
}

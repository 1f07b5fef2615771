/*
 * Edits the economic user settings. LoadData takes them from SettingsManager and queries the
 * supply cost kind and harvest price kind they reference, and it keeps the settings only if those
 * queries pass the check. On save, the settings are written through the settings service at
 * register level. When the result passes, SettingsManager is refreshed and two notifiers announce
 * the new harvest price kind and supply price kind. Both lookup fields switch their loading level
 * to full data when their lookup modules initialize.
 */
using System;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Defines the <see cref="InputEconomicSettingsModule" />.
    /// </summary>
    public class InputEconomicSettingsModule : UIItemModule<EconomicUserSettings, InputEconomicSettings.EconomicUserSettingsView>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputEconomicSettingsModule" /> class.
        /// </summary>
        public InputEconomicSettingsModule() : base()
        {
            // The supply cost kind field's lookup gets its filter adjusted by the handler below
            // when that lookup initializes.
            LookupEvents[InputEconomicSettings.EconomicUserSettingsView.SupplyCostKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter>>(InputEconomicSettingsModule_Initialize);
            // The harvest price kind field has its own handler because its filter type differs.
            LookupEvents[InputEconomicSettings.EconomicUserSettingsView.HarvestPriceKindIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupHarvestPriceKindFilter>>(InputEconomicSettingsModule_Initialize_LookupHarvestPriceKind);
            this.Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
        }


        /// <summary>
        /// Handles the SaveExecuted event of the Manager.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExecutedEventArgs"/> instance containing the event data.</param>
        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult;
            // The save always uses the fixed Register context level, not a mode chosen at run
            // time.
            ServiceProviderHelper<ISettingsService>.Instance.SaveEconomic(PVContextLevel.Register, this.CurrentEntity, out businessResult);
            // Refreshing the cache, sending both notifications and setting e.Success all depend on
            // CheckBusinessResult returning true; otherwise e.Success is left unchanged here.
            if (CheckBusinessResult(businessResult))
            {
                SettingsManager.UpdateSettings(this.CurrentEntity);
                // The explicit cast needs HarvestPriceKindId to hold a value, because casting a
                // null nullable throws.
                Economic.Supply.ChangeHarvestPriceKindEventArgs evHarvestPriceKind = new Economic.Supply.ChangeHarvestPriceKindEventArgs
                {
                    HarvestPriceKindId = (short)this.CurrentEntity.HarvestPriceKindId
                };
                // The notifier instance is found by its description, so only listeners registered
                // under HarvestPriceKindDescription receive the new id.
                InstanceFor<ComponentModel.UINotifier<Economic.Supply.ChangeHarvestPriceKindEventArgs>>(Economic.Supply.StockDataChangedNotifierDescriptions.HarvestPriceKindDescription).Notify(evHarvestPriceKind);
                Economic.Supply.ChangeSupplyPriceKindEventArgs evSupplyPriceKind = new Economic.Supply.ChangeSupplyPriceKindEventArgs
                {
                    SupplyPriceKindId = this.CurrentEntity.SupplyCostKindId
                };
                // Same pattern for the supply price kind, which takes SupplyCostKindId directly
                // without a cast.
                InstanceFor<ComponentModel.UINotifier<Economic.Supply.ChangeSupplyPriceKindEventArgs>>(Economic.Supply.StockDataChangedNotifierDescriptions.SupplyPriceKindDescription).Notify(evSupplyPriceKind);
                e.Success = true;
            }
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        public void LoadData()
        {
            // Starting from an empty result means that when no settings are found, nothing is
            // merged and the final check runs on an empty result.
            var businessResult = new BusinessResult();

            var entity = SettingsManager.GetSettings<EconomicUserSettings>();
            if (entity != null)
            {
                BusinessResult innerBusinessResult;

                // LookupSupplyCostKind
                var filterSupplyCostKind = new LookupSupplyCostKindFilter
                {
                    IdsToLoad = new System.Collections.Generic.HashSet<int>() { entity.SupplyCostKindId },
                    LoadingLevel = LoadingLevel.NumberAndName
                };
                // The returned entities are not kept; only the lookup's business result is merged,
                // which checks that the stored id can be loaded.
                InstanceFor<LookupSupplyCostKindDataProvider>(LookupSupplyCostKindDataProvider.ContextDescription).GetEntities(filterSupplyCostKind, out innerBusinessResult);
                businessResult.Merge(innerBusinessResult);

                var filterHarvestPriceKind = new LookupHarvestPriceKindFilter
                {
                    IdsToLoad = new System.Collections.Generic.HashSet<short>() { entity.HarvestPriceKindId.GetValueOrDefault() },
                    LoadingLevel = LoadingLevel.NumberAndName
                };
                InstanceFor<LookupHarvestPriceKindDataProvider>(LookupHarvestPriceKindDataProvider.Description).GetEntities(filterHarvestPriceKind, out innerBusinessResult);
                businessResult.Merge(innerBusinessResult);
            }

            // If the merged results fail the check, the previous CurrentEntity stays in place.
            if (this.CheckBusinessResult(businessResult))
            {
                //Set current item
                this.CurrentEntity = entity;
            }
        }

        /// <summary>
        /// Handles the Initialize event of the supply cost kind lookup.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="InitializeLookupModuleEventArgs{LookupSupplyCostKindFilter}"/> instance containing the event data.</param>
        void InputEconomicSettingsModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter> e)
        {
            // Opening the lookup loads full data, while LoadData's check only asks for number and
            // name.
            e.Params.LoadingLevel = LoadingLevel.FullData;
        }

        void InputEconomicSettingsModule_Initialize_LookupHarvestPriceKind(object sender, InitializeLookupModuleEventArgs<LookupHarvestPriceKindFilter> e)
        {
            // Same loading level change, applied to the harvest price kind lookup.
            e.Params.LoadingLevel = LoadingLevel.FullData;
        }
    }
}

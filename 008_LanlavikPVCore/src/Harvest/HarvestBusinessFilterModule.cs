/*
 * Holds the read-only harvest filter entity that a business filter form works on. LoadFilter
 * builds a fresh filter, taking its default settings from the default-filter module and starting
 * with empty harvest settings. ClearFilter later empties the botanical species list inside an
 * edit. The constructor hooks the botanical species lookup and routes default-filter changes to
 * DefaultFilterSettingsChanged, which does nothing.
 */
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Harvest.HarvestBusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Harvest
{
    public class HarvestBusinessFilterModule : UIItemModule<HarvestFilter, HarvestFilterView>, IBusinessFilterModule
    {
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        public IPVModule HostModule { get; set; }

        public override bool IsAlive
        {
            get
            {
                // HostModule must be assigned before this is read, because it is dereferenced
                // without a null check.
                return HostModule.IsAlive;
            }
        }

        public DisplayDataMode CurrentDisplayDataMode { get; set; }

        public HarvestBusinessFilterModule() : base(new UIModuleOption[]
        {
            UIModuleBaseOptions.ReadOnly,
            UIModuleBaseOptions.NotNotifyEditing
        })
        {
            // LookupEvents is reached through the type, so each constructed module adds another
            // handler to this shared event.
            LookupBotanicalSpeciesModule.LookupEvents[HarvestFilterSettingsView.BotanicalSpeciesIdsProperty].Initialize += this.HarvestBusinessFilterModule_Initialize;
            this.DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(null);
            this.DefaultFilterSettingsModule.FilterChanged += delegate (object sender, DefaultFilterSettingsChangedEventArgs e)
            {
                this.DefaultFilterSettingsChanged(e.ChangedFilters);
            };
        }

        private void HarvestBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e)
        {
            // When filter parameters are supplied, the lookup loads by module hash with an empty
            // filter value, and the after-initialization branch is skipped.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.ModuleHash;
                e.Params.FilterValue = string.Empty;
                return;
            }
            if (e.CurrentTrigger == InitializeTrigger.AfterInitialization)
            {
                e.Params.LoadingLevel = LoadingLevel.Cache;
                e.Params.IsOnlyBotanicalSpeciesUsed = true;
            }
        }

        public void ClearFilter()
        {
            // Only an edit opened here is ended, so an edit the caller already had open stays
            // open.
            bool flag = base.CurrentItem.IsEditing;
            if (!flag)
            {
                base.CurrentItem.BeginEdit();
            }
            if (base.CurrentEntity.HarvestFilterSettings.BotanicalSpeciesIds != null && base.CurrentEntity.HarvestFilterSettings.BotanicalSpeciesIds.Count > 0)
            {
                base.CurrentEntity.HarvestFilterSettings.BotanicalSpeciesIds.Clear();
            }
            // If validation fails, the edit begun above is left open.
            if (!flag && base.CurrentItem.Validate(CultureInfo.CurrentCulture))
            {
                base.CurrentItem.EndEdit();
            }
        }

        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
        }

        public void LoadFilter()
        {
            // ClearFilter dereferences HarvestFilterSettings, so this must run before it.
            base.CurrentEntity = new HarvestFilter
            {
                DefaultFilterSettings = this.DefaultFilterSettingsModule.CurrentEntity
            };
            base.CurrentEntity.HarvestFilterSettings = new HarvestFilterSettings();
        }

        public void SaveFilter()
        {
        }
    }
}

using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Seed.SeedBusinessFilter;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Supply.Seed
{
	public class SeedBusinessFilterModule : 
		UIItemModule<SeedFilter, SeedFilterView>,
		IBusinessFilterModule
	{
		#region IBusinessFilterModule Members
		public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }
		public global::Lanlavik.Windows.Input.DisplayDataMode CurrentDisplayDataMode { get; set; }
		public IPVModule HostModule { get; set; }
        #endregion

		/// <summary>
		/// Champ indiquant si le module est actif.
		/// </summary>
		public override bool IsAlive
		{
			get
			{
				return (this.HostModule as InputSeedModule).IsAlive;
			}
		}

		public SeedBusinessFilterModule()
			: base(new UIModuleOption[] { UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly })
		{
            LookupBotanicalSpeciesModule.LookupEvents[SeedFilterSettingsView.BotanicalSpeciesIdsProperty].Initialize += InitializeLookupBotanicalSpecies;

			// FilterChange
			this.DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule();
			this.DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
		}

		#region EventHandler

		void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
		{
			this.DefaultFilterSettingsChanged(e.ChangedFilters);
		}

		private void InitializeLookupBotanicalSpecies(object sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e)
		{
			((LookupFilterBase)e.Params).LoadingLevel = LoadingLevel.Full;
			e.Params.IsOnlySeedUsed = true;
            e.Params.FarmGroupIds = this.CurrentEntity.DefaultFilterSettings.FarmGroupIds.ToList();
        }

        #endregion

        #region Method

        public void ClearFilter()
		{
			BusinessResult businessResult;

			SeedFilterSettings seedFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadSeedFilter(PVContextLevel.User, out businessResult);

			this.CurrentEntity = new SeedFilter();
			this.CurrentEntity.DefaultFilterSettings = this.DefaultFilterSettingsModule.CurrentEntity;
			this.CurrentEntity.SeedFilterSettings = seedFilterSettings;

			this.ThrowBusinessResult(businessResult);
		}

		public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
		{
            this.CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
            if (this.CurrentItem.SeedFilterSettings.BotanicalSpeciesIds != null && this.CurrentItem.SeedFilterSettings.BotanicalSpeciesIds.Any())
                this.CurrentItem.SeedFilterSettings.BotanicalSpeciesIds.Clear();
        }

        public void LoadFilter()
		{
			BusinessResult businessResult;

			SeedFilterSettings seedFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadSeedFilter(PVContextLevel.User, out businessResult);

			this.CurrentEntity = new SeedFilter() {
                DefaultFilterSettings = this.DefaultFilterSettingsModule.CurrentEntity
            };
			this.CurrentEntity.SeedFilterSettings = seedFilterSettings;

			this.ThrowBusinessResult(businessResult);
		}

		public void SaveFilter()
		{
			BusinessResult businessResult;
			ServiceProviderHelper<ISettingsService>.Instance.SaveSeedFilter(this.CurrentItem.UpdatingEntity.SeedFilterSettings, PVContextLevel.User, out businessResult);

			if(businessResult.HasViolations())
				this.ThrowBusinessResult(businessResult);
		}

		#endregion
	}
}

/*
 * Keeps the stock price harvest filter entity and the harvest year caption shown beside its
 * checkbox. The constructor hooks setup of the botanical species lookup for the
 * BotanicalSpeciesIds property and subscribes to changes of the default filter settings.
 * LoadFilter builds a fresh filter from those default settings and derives the year label. Each
 * later default-settings change replaces the entity's settings and refreshes the label.
 * ClearFilter resets the species and the used-harvest flag inside an edit.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.ComponentModel;
using System.Globalization;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	public class StockPriceHarvestBusinessFilterModule : UIItemModule<StockPriceHarvestFilter, StockPriceHarvestBusinessFilter.StockPriceHarvestFilterView>, IBusinessFilterModule
	{
		private string _changeCurrentHarvestYearLabel;
		public InputDefaultFilterSettingsModule DefaultFilterSettingsModule {
			get;
			set;
		}
		public IPVModule HostModule {
			get;
			set;
		}
		/// <summary>
		/// Liveness follows the host module, so HostModule must be set before IsAlive is read.
		/// </summary>
		public override bool IsAlive {
			get {
				return HostModule.IsAlive;
			}
		}
		public DisplayDataMode CurrentDisplayDataMode {
			get;
			set;
		}
		/// <summary>
		/// The resource text is fetched with the current year label as argument; the label setter
		/// raises the change for this property.
		/// </summary>
		public string CheckBoxLabelHarvestYearUsed {
			get {
				return ApplicationResources.Instance.GetString("Core.Economic.Harvest.StockPriceHarvestBusinessFilterForm.CheckBoxLabelHarvestYearUsed", _changeCurrentHarvestYearLabel);
			}
		}
		public string ChangeCurrentHarvestYearLabel {
			get {
				return _changeCurrentHarvestYearLabel;
			}
			set {
				_changeCurrentHarvestYearLabel = value;
				this.RaisePropertyChanged("CheckBoxLabelHarvestYearUsed");
			}
		}
		private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
		{
			this.DefaultFilterSettingsChanged(e.ChangedFilters);
		}

		/// <summary>
		/// With filter parameters, the lookup loads all fields and filters by the criteria text;
		/// otherwise only a drop-down opening restricts it to species in use, and other triggers
		/// leave the parameters unchanged.
		/// </summary>
		private void StockPriceHarvestBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter> e)
		{
			if (e.FilterParams != null) {
				e.Params.LoadingLevel = LoadingLevel.AllFields;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				return;
			}
			if (e.CurrentTrigger == InitializeTrigger.TriggerDropDownOpened) {
				e.Params.LoadingLevel = LoadingLevel.Custom;
				e.Params.IsOnlyBotanicalSpeciesUsed = true;
			}
		}

		public void ClearFilter()
		{
			// An edit is opened only if none is open, and closed only in that case and when
			// validation passes, so a caller's edit stays open.
			bool isEditing = base.CurrentItem.IsEditing;
			if (!isEditing) {
				base.CurrentItem.BeginEdit();
			}
			if (base.CurrentEntity.StockPriceHarvestFilterSettings.BotanicalSpeciesIds != null && base.CurrentEntity.StockPriceHarvestFilterSettings.BotanicalSpeciesIds.Count > 0) {
				base.CurrentEntity.StockPriceHarvestFilterSettings.BotanicalSpeciesIds.Clear();
			}
			// Reset to true, the same default LoadFilter sets.
			base.CurrentEntity.StockPriceHarvestFilterSettings.IsOnlyHarvestUsed = true;
			if (!isEditing && base.CurrentItem.Validate(CultureInfo.CurrentCulture)) {
				base.CurrentItem.EndEdit();
			}
		}

		public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
		{
			// Changes arriving before LoadFilter has created the entity are ignored.
			if (base.CurrentEntity == null) {
				return;
			}
			base.CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
			this.ModifiedHarvestYear(base.CurrentItem.DefaultFilterSettings.HarvestYearId);
		}

		public void LoadFilter()
		{
			var result = new BusinessResult();
			var settings = new StockPriceHarvestFilterSettings();
			settings.IsOnlyHarvestUsed = true;
			// The default settings come from the module created in the constructor.
			base.CurrentEntity = new StockPriceHarvestFilter { DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity };
			base.CurrentEntity.StockPriceHarvestFilterSettings = settings;
			this.ModifiedHarvestYear(base.CurrentItem.DefaultFilterSettings.HarvestYearId);
			base.CheckBusinessResult(result);
		}

		public void SaveFilter()
		{
		}

		private void ModifiedHarvestYear(Guid harvestYearId)
		{
			// The label is the year's YearId in invariant text, and it is reassigned only when
			// that text differs, which avoids a redundant change notification.
			LookupHarvestYear harvestYear = base.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);
			if (ChangeCurrentHarvestYearLabel != harvestYear.YearId.ToString(CultureInfo.InvariantCulture)) {
				this.ChangeCurrentHarvestYearLabel = harvestYear.YearId.ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The options make the module read-only and keep it from notifying about editing.
		/// </summary>
		public StockPriceHarvestBusinessFilterModule()
		: base(new UIModuleOption[] { UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly })
		{
			// Registers on lookup events shared by botanical species lookups and keyed by the
			// settings view's BotanicalSpeciesIds property, so lookups bound to it are set up
			// here.
			UILookupModuleBase<LookupBotanicalSpeciesModule, LookupBotanicalSpecies, EntityViewBase<LookupBotanicalSpecies>, int, LookupBotanicalSpeciesFilter, EntityViewBase<LookupBotanicalSpeciesFilter>>.LookupEvents[StockPriceHarvestBusinessFilter.StockPriceHarvestFilterSettingsView.BotanicalSpeciesIdsProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupBotanicalSpeciesFilter>>(this.StockPriceHarvestBusinessFilterModule_Initialize);
			this.DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule((ISettingsService)null);
			this.DefaultFilterSettingsModule.FilterChanged += new EventHandler<DefaultFilterSettingsChangedEventArgs>(this.DefaultFilterSettingsModule_FilterChanged);
		}
	}
}

/*
 * Filter module for exclusion zones, whose filter holds only the default filter settings.
 * LoadFilter builds that filter from the settings module's current entity. After that, each
 * FilterChanged event from the settings module replaces the settings in the current filter.
 */
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Znt.Filter
{
	public class ExclusionZntZoneBusinessFilterModule : UIItemModule<ExclusionZntZoneFilter, EntityViewBase<ExclusionZntZoneFilter>>, IBusinessFilterModule
	{
		public InputDefaultFilterSettingsModule DefaultFilterSettingsModule
		{
			get;
			set;
		}

		public IPVModule HostModule
		{
			get;
			set;
		}

		public ExclusionZntZoneBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
		{
			DefaultFilterSettingsModule = defaultFilterSettingsModule;
			DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
		}

		private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
		{
			// This handler needs a current filter, so LoadFilter must have run before the settings
			// module raises FilterChanged.
			base.CurrentEntity.DefaultFilterSettings = e.ChangedFilters;
		}

		public void ClearFilter()
		{
		}

		public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
		{
		}

		public void LoadFilter()
		{
			base.CurrentEntity = MakeFilter(((UIItemModule<DefaultFilterSettings, Settings.InputDefaultFilterSettings.DefaultFilterSettingsView, UIItemModuleManager>)DefaultFilterSettingsModule).CurrentEntity);
		}

		/// <summary>
		/// The given settings object is stored in the new filter as it is, without cloning.
		/// </summary>
		public static ExclusionZntZoneFilter MakeFilter(DefaultFilterSettings defaultFilter)
		{
			return new ExclusionZntZoneFilter
			{
				DefaultFilterSettings = defaultFilter
			};
		}

		public void SaveFilter()
		{
		}
	}
}

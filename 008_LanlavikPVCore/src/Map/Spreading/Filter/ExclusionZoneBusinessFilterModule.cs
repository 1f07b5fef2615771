/*
 * Supplies the exclusion-zone filter without any user choice. LoadFilter lists the id of every
 * kind the plot settings manage, together with the default-filter module's current settings. Later
 * default-filter changes are copied in by the FilterChanged handler. HostModule is not set by the
 * constructor and must be assigned before LoadFilter reads it.
 */
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    public class ExclusionZoneBusinessFilterModule : UIItemModule<ExclusionZoneFilter, EntityViewBase<ExclusionZoneFilter>>, IBusinessFilterModule
    {
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        public IPVModule HostModule { get; set; }

        public ExclusionZoneBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
        {
            DefaultFilterSettingsModule = defaultFilterSettingsModule;
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
        }

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // This event is the only path that updates the settings, because
            // DefaultFilterSettingsChanged does nothing here.
            CurrentEntity.DefaultFilterSettings = e.ChangedFilters;
        }

        public void ClearFilter() { }

        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings) { }

        public void LoadFilter()
        {
            // Has no load-once guard, so each call replaces CurrentEntity. Kinds are looked up
            // through HostModule rather than this module.
            CurrentEntity = Helper.MakeExclusionZoneFilter(DefaultFilterSettingsModule.CurrentEntity,
                                                          SettingsManager.GetSettings<PlotSettings>(),
                                                          HostModule.InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content);
        }

        public void SaveFilter() { }
    }
}

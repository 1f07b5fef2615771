using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    /// <summary>
    /// Actual <see cref="IBusinessFilterModule"/> to filter a list of IMapFilterable entities.
    /// </summary>
    /// <seealso cref="UIItemModule&lt;ExclusionSPZoneFilter, Windows.Data.EntityViewBase&lt;ExclusionSPZoneFilter&gt;&gt;" />
    /// <seealso cref="IBusinessFilterModule" />
    public class ExclusionSPZoneBusinessFilterModule : UIItemModule<ExclusionSPZoneFilter, EntityViewBase<ExclusionSPZoneFilter>>, IBusinessFilterModule
    {
        /// <summary>
        /// Gets or sets the default filter settings module.
        /// </summary>
        /// <value>
        /// The default filter settings module.
        /// </value>
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }
        /// <summary>
        /// Gets or sets the host module.
        /// </summary>
        /// <value>
        /// The host module.
        /// </value>
        public IPVModule HostModule { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExclusionSPZoneBusinessFilterModule" /> class.
        /// </summary>
        /// <param name="defaultFilterSettingsModule">The default filter settings module.</param>
        public ExclusionSPZoneBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
        {
            DefaultFilterSettingsModule = defaultFilterSettingsModule;
            // The constructor subscribes to the settings module and never unsubscribes, so the
            // settings module keeps this filter alive. A null argument throws here.
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
        }

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            // This relies on CurrentEntity having been set by LoadFilter first; an event raised
            // before that throws a NullReferenceException.
            CurrentEntity.DefaultFilterSettings = e.ChangedFilters;
        }
        /// <summary>
        /// Clear the filter and reset to default settings.
        /// </summary>
        public void ClearFilter()
        {
        }

        /// <summary>
        /// Triggered on default filter settings changed.
        /// </summary>
        /// <param name="defaultFilterSettings">The default filter settings.</param>
        public void DefaultFilterSettingsChanged(Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
        }

        /// <summary>
        /// Loads the filter.
        /// </summary>
        public void LoadFilter()
        {
            // HostModule must be set before LoadFilter is called, because the constructor does not
            // set it. The filter is rebuilt from the default filter settings, the plot settings
            // and the host's current SPE kind, replacing any entity that was there before.
            CurrentEntity = Helper.MakeExclusionSPZoneFilter(DefaultFilterSettingsModule.CurrentEntity, SettingsManager.GetSettings<Common.Settings.PlotSettings>(),
                HostModule.InstanceFor(SpeKindDataProvider.Description).Content);
        }

        /// <summary>
        /// Saves the filter.
        /// </summary>
        public void SaveFilter()
        {
        }
    }
}

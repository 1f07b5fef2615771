/*
 * Holds a read-only PlantedGrapeFilter for planted-grape parcels and keeps its
 * DefaultFilterSettings in step with an InputDefaultFilterSettingsModule. LoadFilter creates the
 * filter once and copies the module's current settings into it. After that, each FilterChanged
 * event from the module replaces those settings. Changes that arrive before LoadFilter are
 * dropped, because there is no filter yet to receive them.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    public class PlantedGrapeBusinessFilterModule : UIItemModule<PlantedGrapeFilter, EntityViewBase<PlantedGrapeFilter>>, IBusinessFilterModule
    {
        /// <summary>
        /// Set by the first LoadFilter call so that later calls do nothing.
        /// </summary>
        private bool _isLoad;
        /// <summary>
        /// Constructor of PlantedGrapeBusinessFilterModule.
        /// </summary>
        /// <param name="defaultFilterSettingsModule">Constructor parameter to get default filter.</param>
        public PlantedGrapeBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
             : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            DefaultFilterSettingsModule = defaultFilterSettingsModule;
            // Subscribing in the constructor means the handler is attached before LoadFilter can
            // run.
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
        }

        void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        #region IBusinessFilterModule

        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        public IPVModule HostModule { get; set; }

        public void ClearFilter()
        {
        }

        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        { 
            // Before LoadFilter has created CurrentEntity there is nothing to update; LoadFilter
            // takes the current default settings itself.
            if (CurrentEntity == null)
            {
                return;
            }
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
        }

        public void LoadFilter()
        {
            if (_isLoad)
            {
                return;
            }
            // The flag is set before the null check, so a second call returns even if
            // CurrentEntity was cleared in the meantime.
            _isLoad = true;

            if (CurrentEntity == null)
            {
                CurrentEntity = new PlantedGrapeFilter();
                // Takes the settings as they stand at load time; later changes arrive through
                // DefaultFilterSettingsChanged.
                CurrentEntity.DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity; 
            }
        }

        public void SaveFilter()
        {
        }

        #endregion IBusinessFilterModule
    }
}

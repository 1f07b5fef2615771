/*
 * Holds the user's choice of excluded spreading-zone kinds for the map. LoadFilter builds the
 * editable entity once. It creates one checked entry for each zone kind that the plot settings
 * manage. The user's checks live in CurrentItem, and ClearFilter sets them all back to checked.
 * MakeFilter turns only the checked entries into an id list, paired with the default-filter
 * settings passed in. Default-filter changes raised by the injected settings module are copied
 * onto CurrentEntity, so that handler relies on LoadFilter having assigned it.
 */
using System.Globalization;
using System.Runtime.CompilerServices;

using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    public class ExcludedAreaBusinessFilterModule : UIItemModule<ExcludedAreaFilter, ExcludedAreaFilterView>, IBusinessFilterModule
    {
        /// <summary>
        /// Set by the first LoadFilter call and never reset here, so later calls keep the existing
        /// entity and the user's checks.
        /// </summary>
        private bool _isLoad = false;

        public ExcludedAreaBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule, IPVModule hostModule) 
            : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            DefaultFilterSettingsModule = defaultFilterSettingsModule;
            // The handler writes into CurrentEntity, so an event raised before LoadFilter has run
            // reaches an entity that may not be assigned yet.
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
            HostModule = hostModule;
        }

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        #region IBusinessFilterModule Members
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        public IPVModule HostModule { get; set; }

        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            // Replaces only the default-filter settings and leaves the kind checks as they are.
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
        }

        public void ClearFilter()
        {
            // Each kind is checked inside its own BeginEdit/EndEdit pair. The item's EndEdit is
            // called only when validation with the current culture succeeds.
            foreach (var speKind in CurrentItem.SpeKinds)
            {
                speKind.BeginEdit();
                speKind.IsChecked = true;
                speKind.EndEdit();
            }

            if (Validate(CultureInfo.CurrentCulture))
            {
                EndEdit();
            }
        }

        public void LoadFilter()
        {
            if (_isLoad) return;
            _isLoad = true;

            // Uses the kind provider's content to turn each managed kind into its id, so a managed
            // kind missing from that content makes the lookup throw.
            CurrentEntity = Helper.MakeInputExcludedAreaFilter(
                SettingsManager.GetSettings<PlotSettings>(),
                InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content);
        }

        public void SaveFilter() { }

        /// <summary>
        /// Génère le nouveau filtre en fonction de la vue utilisateur et du filtre sur les valeurs par défaut.
        /// </summary>
        /// <param name="defaultFilter">Filtre sur les valeurs par défaut.</param>
        /// <returns><see cref="ExcludedAreaFilter"/></returns>
        public ExcludedAreaFilter MakeFilter(DefaultFilterSettings defaultFilter)
        {
            // Takes ids from the live CurrentItem checks, and uses the defaultFilter argument
            // rather than the settings stored on CurrentEntity.
            return Helper.MakeExcludedAreaFilter(CurrentItem, defaultFilter);
        }        
        #endregion IBusinessFilterModule Members       
    }    
}

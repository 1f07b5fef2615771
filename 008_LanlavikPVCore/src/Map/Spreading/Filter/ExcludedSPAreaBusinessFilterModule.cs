/*
 * Wraps an ExcludedSPAreaFilter as a read-only business filter module whose entity is built once,
 * by LoadFilter, from plot settings and the SpeKind data provider content. Changes from the
 * injected default-settings module are pushed onto that entity. ClearFilter re-checks the SpeKind
 * entries and commits when validation passes, and MakeFilter turns the current view into a filter
 * for a given default filter. LoadFilter has to run before the other members touch the entity.
 */
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    public class ExcludedSPAreaBusinessFilterModule : UIItemModule<ExcludedSPAreaFilter, ExcludedSPAreaFilterView>, Lanlavik.PV.Core.BusinessFilter.IBusinessFilterModule
    {
        public ExcludedSPAreaBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule, IPVModule hostModule)
            : base(Lanlavik.Windows.Data.UIModuleBaseOptions.NotNotifyEditing ,Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly)
        {
            DefaultFilterSettingsModule = defaultFilterSettingsModule;
            // The subscription is made in the constructor, so any later change in the default
            // settings module reaches the entity through DefaultFilterSettingsChanged.
            DefaultFilterSettingsModule.FilterChanged += new System.EventHandler<DefaultFilterSettingsChangedEventArgs>(DefaultFilterSettingsModule_FilterChanged);
            HostModule = hostModule;
        }

        /// <summary>
        /// DefaultFilterSettingsModule_FilterChanged
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">e.</param>
        void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        /// <summary>
        /// DefaultFilter settings changed.
        /// </summary>
        /// <param name="defaultFilterSettings"></param>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            ((Lanlavik.PV.Common.BusinessFilter.FilterBase)CurrentEntity).DefaultFilterSettings = defaultFilterSettings;
        }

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

        /// <summary>
        /// Clears filter.
        /// </summary>
        public void ClearFilter()
        {
            // Each SpeKind view gets its own BeginEdit/EndEdit around IsChecked = true, so
            // clearing selects every kind rather than none.
            foreach (SpeKindFilterView view in CurrentItem.SpeKinds)
            {
                view.BeginEdit();
                view.IsChecked = true;
                view.EndEdit();
            }

            // The module edit is committed only when validation succeeds; otherwise it stays open
            // with the re-checked values.
            if (Validate(CultureInfo.CurrentCulture))
            {
                EndEdit();
            }
        }

        private bool _isFilterLoaded;

        /// <summary>
        /// Loads the filter.
        /// </summary>
        public void LoadFilter()
        {
            // The flag turns repeated calls into no-ops, so an entity already being edited is not
            // replaced by a fresh default one.
            if (_isFilterLoaded)
            {
                // sortir si déjà chargé
                return ;
            }
            _isFilterLoaded = true;

            //charger les valeurs par défaut à partir des paramétrages
            CurrentEntity = Helper.MakeInputExcludedSPAreaFilter(SettingsManager.GetSettings<PlotSettings>(), InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content);
        }

        /// <summary>
        /// Saves the filter.
        /// </summary>
        public void SaveFilter()
        {

        }

        public ExcludedSPAreaFilter MakeFilter(DefaultFilterSettings defaultFilter)
        {
            return Helper.MakeExcludedSPAreaFilter(CurrentItem, defaultFilter);
        }
    }
}

using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply.Fertilizer.FertilizerBusinessFilter;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Business filter of the fertilizers (their kinds and name, saved in the user's settings), as the other supplies'
    /// business filter modules are.
    /// </summary>
    public class FertilizerBusinessFilterModule : UIItemModule<FertilizerFilter, FertilizerFilterView>, IBusinessFilterModule
    {
        #region Properties

        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        public DisplayDataMode CurrentDisplayDataMode { get; set; }

        public IPVModule HostModule { get; set; }

        /// <summary>
        /// The filter stays alive as long as its host, the input fertilizer module.
        /// </summary>
        public override bool IsAlive
        {
            get { return (HostModule as InputFertilizerModule).IsAlive; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Listens to the shared default filter.
        /// </summary>
        public FertilizerBusinessFilterModule()
            : base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
        {
            DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(null);
            DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
        }

        private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
        {
            DefaultFilterSettingsChanged(e.ChangedFilters);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Puts back the user's saved fertilizer filter.
        /// </summary>
        public void ClearFilter()
        {
            BusinessResult businessResult;
            CurrentEntity.FertilizerFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadFertilizerFilter(PVContextLevel.User, out businessResult);
            ThrowBusinessResult(businessResult);
        }

        /// <summary>
        /// Takes the changed default filter; the chosen fertilizer kinds are emptied, as they may not exist in the new
        /// farm groups.
        /// </summary>
        /// <param name="defaultFilterSettings">the default filter settings changed</param>
        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {
            CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
            if (CurrentItem.FertilizerFilterSettings.FertilizerKinds != null && CurrentItem.FertilizerFilterSettings.FertilizerKinds.Any())
            {
                CurrentItem.FertilizerFilterSettings.FertilizerKinds.Clear();
            }
        }

        /// <summary>
        /// Loads the user's fertilizer filter, on the default filter settings of the default filter module.
        /// </summary>
        public void LoadFilter()
        {
            CurrentEntity = new FertilizerFilter
            {
                DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity
            };
            BusinessResult businessResult;
            CurrentEntity.FertilizerFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadFertilizerFilter(PVContextLevel.User, out businessResult);
            ThrowBusinessResult(businessResult);
        }

        /// <summary>
        /// Saves the fertilizer filter in the user's settings.
        /// </summary>
        public void SaveFilter()
        {
            BusinessResult businessResult;
            ServiceProviderHelper<ISettingsService>.Instance.SaveFertilizerFilter(CurrentItem.UpdatingEntity.FertilizerFilterSettings, PVContextLevel.User, out businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }

        #endregion
    }
}

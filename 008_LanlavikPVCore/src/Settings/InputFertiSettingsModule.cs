/*
 * Loads FertiSettings from SettingsManager when the module is built. On each save it writes them
 * through the settings service under the current setting mode, refreshes SettingsManager, and
 * reports the outcome through e.Success.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Defines the <see cref="InputFertiSettingsModule" />.
    /// </summary>
    public class InputFertiSettingsModule : UIItemModule<FertiSettings, InputFertiSettings.FertiSettingsView>
    {
        public InputFertiSettingsModule()
        {
            LoadData();
            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
        }

        public void LoadData()
        {
            CurrentEntity = SettingsManager.GetSettings<FertiSettings>();
        }

        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Save new settings file to storage 
            var result = ServiceProviderHelper<ISettingsService>.Instance.SaveFerti(this.CurrentEntity, PVContextManager.CurrentSettingMode);
            // The cache is updated before the result is checked, so it holds the edited entity
            // even when the save reports violations.
            SettingsManager.UpdateSettings(this.CurrentEntity);
            e.Success = CheckBusinessResult(result);
        }
    }
}

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings.InputDiagnosisSettings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Module behind the diagnosis settings screen: loads DiagnosisSettings from the settings cache and saves them,
    /// through the settings service at the current setting mode, on the manager's save; a save without violations is
    /// notified to the screens that listen to the diagnosis settings.
    /// </summary>
    public class InputDiagnosisSettingsModule : UIItemModule<DiagnosisSettings, DiagnosisSettingsView>
    {
        private short _isZNTManaged;

        public InputDiagnosisSettingsModule()
        {
            Manager.SaveExecuted += Manager_SaveExecuted;
            LoadData();
        }

        /// <summary>
        /// Whether the plot settings manage ZNT (buffer zones); the form sets it from them each time it loads.
        /// </summary>
        public short IsZNTManaged
        {
            get { return _isZNTManaged; }
            set
            {
                _isZNTManaged = value;
                RaisePropertyChanged(nameof(IsZNTManaged));
            }
        }

        private void LoadData()
        {
            CurrentEntity = SettingsManager.GetSettings<DiagnosisSettings>();
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult;
            ServiceProviderHelper<ISettingsService>.Instance.SaveDiagnosis(CurrentEntity, PVContextManager.CurrentSettingMode, out businessResult);
            if (businessResult.HasViolations())
            {
                e.Success = false;
                ThrowBusinessResult(businessResult);
                return;
            }

            SettingsManager.UpdateSettings(CurrentEntity);
            InstanceFor(SettingsNotifierDescriptions.DiagnosisSettingsNotifierDescription).Notify(new DiagnosisSettingsNotifierEventArgs { Settings = CurrentEntity });
        }
    }
}

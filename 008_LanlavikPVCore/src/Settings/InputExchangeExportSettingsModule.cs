/*
 * Loads the exchange export settings from SettingsManager when the module is built, and saves them
 * through the settings service under the current setting mode. After a save without violations, it
 * refreshes the cached settings and recalculates two toolbar rights. These depend on the saved
 * IsWanaka flag, function right "319", whether the server configuration is Wanaka and, for the
 * offers right, whether the user is an admin.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.UIContracts.Menus;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Defines the <see cref="InputExchangeExportSettingsModule" />.
    /// </summary>
    public class InputExchangeExportSettingsModule : UIItemModule<ExchangeExportSettings, InputExchangeExportSettings.ExchangeExportSettingsView>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputExchangeExportSettingsModule" /> class.
        /// </summary>
        public InputExchangeExportSettingsModule() : base()
        {
            // The data is loaded inside the constructor, so CurrentEntity is already set when the
            // form receives the module.
            this.LoadData();
            this.Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(this.Manager_SaveExecuted);
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        public void LoadData()
        {
            this.CurrentEntity = SettingsManager.GetSettings<ExchangeExportSettings>();
        }

        /// <summary>
        /// Gets the Wanaka RightType.
        /// </summary>
        public static RightType IsWanakaRightType
        {
            get
            {
                // This depends only on the configuration type, not on any saved setting.
                if (ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.Wanaka)
                {
                    return RightType.ReadAndWrite;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Save new settings file to storage 
            var result = ServiceProviderHelper<ISettingsService>.Instance.SaveExchange(this.CurrentEntity, PVContextManager.CurrentSettingMode);

            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
                e.Success = false;
            }
            else
            {
                SettingsManager.UpdateSettings(this.CurrentEntity);
                // The function named "UserInfos" goes through an as-cast that feeds IsUserAdmin
                // directly, so it must be a UserInfoFunction.
                bool userIsAdmin = (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("UserInfos") as Common.Right.UserInfoFunction).IsUserAdmin;
                // The right counts as granted unless its right type is None.
                bool rightEventSyncro = !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "319");
                // Wanaka=>ConfigurationType server 
                bool rightWanakaServer = true;
                // This ends up true only on a Wanaka configuration.
                rightWanakaServer = ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.Wanaka;

                // For example, with IsWanaka 1, right 319 granted, a Wanaka server and a non-admin
                // user, WanakaRightType becomes ReadAndWrite while the offers right below becomes
                // None.
                ToolBarRightsManager.Instance.WanakaRightType = (this.CurrentEntity.IsWanaka == 1 && rightEventSyncro && rightWanakaServer) ? RightType.ReadAndWrite : RightType.None;
                ToolBarRightsManager.Instance.WanakaOffersSettingsRightType = (this.CurrentEntity.IsWanaka == 1 && rightEventSyncro && rightWanakaServer && userIsAdmin) ? RightType.ReadAndWrite : RightType.None;
            }
        }
    }
}

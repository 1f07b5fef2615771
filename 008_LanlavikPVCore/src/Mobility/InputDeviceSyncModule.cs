/*
 * Backs the device sync dialog. LoadData fills a DeviceSync with the host name, service port,
 * versions, service address, QR code text and the current sync settings. On save, the sync
 * settings go to the settings service, and they reach the local settings cache only when the
 * service reports no violations. Computed properties build labels for the current, previous and
 * next harvest years, starting from the default filter's harvest year. Other properties switch
 * parts of the form between Override and DisplayOnly, based on FAH configuration, a function right
 * check, and whether a local address was found at load time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Resources;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Mobility
{
    public class InputDeviceSyncModule : Lanlavik.Windows.Data.UIItemModule<Lanlavik.PV.Common.Mobility.DeviceSync, Lanlavik.PV.Core.Mobility.InputDeviceSync.DeviceSyncView>
    {
        /// <summary>
        /// Starts as Override and is only ever lowered to DisplayOnly by LoadData. Nothing in this
        /// class raises it back.
        /// </summary>
        private RightType _qrCodeOverrideRightType = RightType.Override;

        public InputDeviceSyncModule()
            : base(Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly)
        {
            // Data is loaded before the save handler is attached, so CurrentEntity exists before
            // any save can be handled.
            LoadData();

            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
        }

        public void LoadData()
        {
            DeviceSync deviceSync = new DeviceSync();

            // The host name comes from DNS. The port comes from the API base URL and is formatted
            // with the invariant culture.
            deviceSync.ServiceComputerName = System.Net.Dns.GetHostName();
            deviceSync.ServicePort = Common.ApiClientHelper.GetBaseUrl().Port.ToString(System.Globalization.CultureInfo.InvariantCulture);

            deviceSync.MobileSyncVersion = Progiciel.Windows.Application.Current.ApplicationInfo.MobileSynchroVersion;
            deviceSync.TechnicalVersion = Progiciel.Windows.Application.Current.ApplicationInfo.Version;

            // In FAH mode the configured default machine address is used; otherwise the local IP
            // address is looked up.
            deviceSync.ServiceAddress = this.IsFAHMode ? PVContextManager.ServiceDefaultMachineAddress : PVContextManager.GetLocalIpAddress(true);
            deviceSync.RadicalApplication = Progiciel.Windows.Application.Current.RadicalApplication.ToString();

            // This runs before the disconnected fallback below. Any use it makes of ServiceAddress
            // therefore sees the raw value, not the localized label.
            new Lanlavik.PV.Common.InformationHelper().BuildQrCodeText(deviceSync, IsFAHMode);

            // Applies only outside FAH mode. A null or empty address locks the QR code to
            // display-only and replaces the address with a localized disconnected text.
            if (!this.IsFAHMode && String.IsNullOrEmpty(deviceSync.ServiceAddress))
            {
                _qrCodeOverrideRightType = RightType.DisplayOnly;
                deviceSync.ServiceAddress = Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.Disconnected");
            }

            // The settings object attached here is the one the save handler later sends to the
            // settings service.
            PV.Common.Settings.SyncSettings syncSettings = PV.Core.Settings.SettingsManager.GetSettings<PV.Common.Settings.SyncSettings>();
            deviceSync.SyncSettings = syncSettings;

            CurrentEntity = deviceSync;
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result;
            // The settings are pushed to the local cache only when the service reports no
            // violations; otherwise e.Success reflects the failure.
            Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.Settings.ISettingsService>.Instance.SaveSyncSettings(this.CurrentItem.Entity.SyncSettings, PVContextManager.CurrentSettingMode, out result);
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
                e.Success = false;
            }
            else
                Lanlavik.PV.Core.Settings.SettingsManager.UpdateSettings(CurrentEntity.SyncSettings);
        }

        /// <summary>
        /// Each call fetches every harvest year at the light loading level and checks whether any
        /// has the given YearId. An empty list gives false.
        /// </summary>
        public bool IsHarvestYearExist(int harvestYearId)
        {
            LookupHarvestYearDataProvider service = InstanceFor<LookupHarvestYearDataProvider>(Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription);

            Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYearFilter filter = new Common.List.HarvestYear.LookupHarvestYearFilter();
            filter.LoadingLevel = Common.LoadingLevel.LevelLight;

            BusinessResult result;
            IList<Common.List.HarvestYear.LookupHarvestYear> harvestYears = service.GetEntities(filter, out result).ToList();

            if (harvestYears.Select(a => a.YearId).Contains(harvestYearId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up the default filter's harvest year by Guid. If no match is found, "-" is
        /// inserted into the localized template instead of a year.
        /// </summary>
        public string CurrentHarvestYear
        {
            get
            {
                string harvestYearText = "-";
                Guid harvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;

                LookupHarvestYearDataProvider service = InstanceFor<LookupHarvestYearDataProvider>(Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription);
                PV.Common.List.HarvestYear.LookupHarvestYear harvestYear = service.GetEntity(harvestYearId);
                if (harvestYear != null)
                {
                    harvestYearText = harvestYear.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                return Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.CurrentHarvestYear", harvestYearText);
            }
        }

        /// <summary>
        /// Each read performs one GetEntity call plus a full list fetch. For example, a current
        /// year of 2024 shows "2023" only if 2023 exists; otherwise it shows "-".
        /// </summary>
        public string PreviousHarvestYear
        {
            get
            {
                string harvestYearText = "-";
                Guid harvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;

                LookupHarvestYearDataProvider service = InstanceFor<LookupHarvestYearDataProvider>(Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription);
                PV.Common.List.HarvestYear.LookupHarvestYear harvestYear = service.GetEntity(harvestYearId);
                if (harvestYear != null && IsHarvestYearExist(harvestYear.YearId - 1))
                {
                    harvestYearText = (harvestYear.YearId - 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                return Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.PreviousHarvestYear", harvestYearText);
            }
        }

        /// <summary>
        /// Mirrors PreviousHarvestYear with YearId + 1. For example, 2024 shows "2025" only if that
        /// year exists.
        /// </summary>
        public string NextHarvestYear
        {
            get
            {
                string harvestYearText = "-";
                Guid harvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;

                LookupHarvestYearDataProvider service = InstanceFor<LookupHarvestYearDataProvider>(Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription);
                PV.Common.List.HarvestYear.LookupHarvestYear harvestYear = service.GetEntity(harvestYearId);
                if (harvestYear != null && IsHarvestYearExist(harvestYear.YearId + 1))
                {
                    harvestYearText = (harvestYear.YearId + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                return Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.NextHarvestYear", harvestYearText);
            }
        }

        /// <summary>
        /// Returns DisplayOnly when the function right check for "280" reports a creation right,
        /// and Override otherwise.
        /// </summary>
        public static RightType DisplayHarvestYearsOverrideRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "280"))
                {
                    return RightType.DisplayOnly;
                }

                return RightType.Override;
            }
        }

        /// <summary>
        /// Always the opposite of DisplayHarvestYearsOverrideRightType, so exactly one of the pair
        /// is Override at a time.
        /// </summary>
        public static RightType NotDisplayHarvestYearsOverrideRightType
        {
            get 
            {
                if (DisplayHarvestYearsOverrideRightType == RightType.Override)
                {
                    return RightType.DisplayOnly;
                }

                return RightType.Override;
            }
        }

        /// <summary>
        /// Reads the configuration type on every access rather than caching it.
        /// </summary>
        private Boolean IsFAHMode
        {
            get
            {
                return ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.FAH;
            }
        }

        /// <summary>
        /// Override in FAH mode, DisplayOnly otherwise. DisplayNonFAHInfoOverrideRightType returns
        /// the reverse.
        /// </summary>
        public RightType DisplayFAHInfoOverrideRightType
        {
            get
            {
                if (this.IsFAHMode)
                {
                    return RightType.Override;
                }

                return RightType.DisplayOnly;
            }
        }

        public RightType DisplayNonFAHInfoOverrideRightType
        {
            get
            {
                if (this.IsFAHMode)
                {
                    return RightType.DisplayOnly;
                }


                return RightType.Override;
            }
        }


        /// <summary>
        /// Reflects the state left by the last LoadData call.
        /// </summary>
        public RightType QrCodeOverrideRightType
        {
            get
            {
                return this._qrCodeOverrideRightType;
            }
        }

        /// <summary>
        /// The step number is 1 with the creation right and 2 without. It is then formatted into
        /// the FAH or non-FAH template using the current culture.
        /// </summary>
        public string HowToInformationPart2
        {
            get
            {
                int value = -1;

                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "280"))
                {
                    value = 1;
                }
                else
                {
                    value = 2;
                }

                if (ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.FAH)
                {
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.HowToInformationPart2FAH"), value);
                }
                else
                {
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.HowToInformationPart2NotFAH"), value);
                }
            }
        }

        /// <summary>
        /// Gives 2 or 3, always one above the number used in HowToInformationPart2 for the same
        /// right.
        /// </summary>
        public static string HowToInformationPart3
        {
            get
            {
                int value = -1;
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "280"))
                {
                    value = 2;
                }
                else
                {
                    value = 3;
                }

                return string.Format(System.Globalization.CultureInfo.CurrentCulture, Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.HowToInformationPart3"), value);
            }
        }

        /// <summary>
        /// Inserts the loaded entity's MobileSyncVersion into the localized template.
        /// </summary>
        public string MobileVersionSync
        {
            get
            {
                return Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.InputDeviceSyncForm.MobileSyncVersion", this.CurrentEntity.MobileSyncVersion);
            }
        }
    }
}

/*
 * Backs the sync settings form: the constructor loads the stored SyncSettings into CurrentEntity,
 * and a save by the manager sends it to ISettingsService. The view's ExecutionMode and its two
 * booleans SyncOnLogOn and SyncOnLogOut carry the same information: Device means neither, Console
 * log-on only, Both log-out only, BothWithLogOnSync both. The Initialized handler derives the
 * booleans from the mode, and the two property-changed handlers rewrite the mode when a boolean
 * changes. Read-only properties build display texts from function rights and from the harvest year
 * selected in the default filter settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Settings.InputSyncSettings;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System.Globalization;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Settings
{
    public class InputSyncSettingsModule : UIItemModule<SyncSettings, SyncSettingsView>
    {
        #region Properties
        /// <summary>
        /// Picks the resource text for the sync title from rights. With function 158 granted and a
        /// creation right on 99, the result is DeviceSync when 140 is also granted and SmartSync
        /// otherwise. With 158 or the 99 creation right missing, it is ConsoleSync when 140 is
        /// granted and either 99 or 4 has a creation right. In every other case it stays empty.
        /// </summary>
        public string DeviceSyncTitle
        {
            get
            {
                string deviceSyncTitle = string.Empty;
                if ((FunctionManager.Instance.GetFunction("158") != null)
                    && (FunctionManager.Instance.GetFunction("158").RightType != RightType.None)
                    && (FunctionManager.Instance.GetFunction("99") != null)
                    && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99"))
                {
                    if ((FunctionManager.Instance.GetFunction("140") != null)
                        && (FunctionManager.Instance.GetFunction("140").RightType != RightType.None))
                    {
                        // && binds tighter than ||, so this reads as (99 exists and has a creation
                        // right) or (4 exists and has a creation right).
                        if ((FunctionManager.Instance.GetFunction("99") != null)
                            && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99")
                            || FunctionManager.Instance.GetFunction("4") != null && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4"))
                        {
                            deviceSyncTitle = ApplicationResources.Instance.GetString("Core.Settings.InputDeviceSyncSettingsForm.DeviceSync");
                        }
                        else
                        {
                            deviceSyncTitle = ApplicationResources.Instance.GetString("Core.Settings.InputDeviceSyncSettingsForm.SmartSync");
                        }
                    }
                    else
                    {
                        deviceSyncTitle = ApplicationResources.Instance.GetString("Core.Settings.InputDeviceSyncSettingsForm.SmartSync");
                    }
                }
                else if ((FunctionManager.Instance.GetFunction("140") != null)
                    && (FunctionManager.Instance.GetFunction("140").RightType != RightType.None))
                {
                    if ((FunctionManager.Instance.GetFunction("99") != null)
                        && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99")
                        || FunctionManager.Instance.GetFunction("4") != null && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4"))
                    {
                        deviceSyncTitle = ApplicationResources.Instance.GetString("Core.Settings.InputDeviceSyncSettingsForm.ConsoleSync");
                    }
                }
                return deviceSyncTitle;
            }
        }
        /// <summary>
        /// Previous harvestYear value
        /// </summary>
        public string PreviousHarvestYear
        {
            get
            {
                // '-' is what the resource text receives when no harvest year is found or the year
                // before it is not in the harvest year list. For a current YearId of 5, the text
                // gets 4 only if IsHarvestYearExist(4) is true.
                string previousHarvestYear = "-";
                Guid harvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                LookupHarvestYear currentHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);
                // The year is looked up by the Guid from the default filter settings; a null
                // result leaves the placeholder in place.
                if (currentHarvestYear != null)
                {
                    // verify id year exist
                    if (IsHarvestYearExist(currentHarvestYear.YearId - 1))
                    {
                        previousHarvestYear = (currentHarvestYear.YearId - 1).ToString(CultureInfo.InvariantCulture);
                    }
                }

                return ApplicationResources.Instance.GetString("Core.Settings.InputDeviceSyncSettingsForm.PreviousHarvestYear", previousHarvestYear);
            }
        }

        /// <summary>
        /// Current harvestYear value
        /// </summary>
        public string CurrentHarvestYear
        {
            get
            {
                string currentHarvestYear = "-";
                Guid harvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                LookupHarvestYear harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);
                if (harvestYear != null)
                {
                    // InvariantCulture keeps the year's digits independent of the current culture,
                    // as in the previous and next year texts.
                    currentHarvestYear = harvestYear.YearId.ToString(CultureInfo.InvariantCulture);
                }

                return ApplicationResources.Instance.GetString("Core.Settings.InputDeviceSyncSettingsForm.CurrentHarvestYear", currentHarvestYear);
            }
        }

        /// <summary>
        /// Next harvestYear value
        /// </summary>
        public string NextHarvestYear
        {
            get
            {
                string nextHarvestYear = "-";
                Guid harvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                LookupHarvestYear currentHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);
                if (currentHarvestYear != null)
                {
                    // verify id year exist
                    if (IsHarvestYearExist(currentHarvestYear.YearId + 1))
                    {
                        nextHarvestYear = (currentHarvestYear.YearId + 1).ToString(CultureInfo.InvariantCulture);
                    }
                }

                return ApplicationResources.Instance.GetString("Core.Settings.InputDeviceSyncSettingsForm.NextHarvestYear", nextHarvestYear);
            }
        }

        /// <summary>
        /// Return the rights of override the settings on Smartphone
        /// </summary>
        public static RightType SmartSyncSettingsOverrideRightType
        {
            get
            {
                // Override is returned only when functions 10241 and 158 both have a right other
                // than None and 99 has a creation right; any missing function gives None.
                if ((FunctionManager.Instance.GetFunction("10241") != null)
                    && (FunctionManager.Instance.GetFunction("10241").RightType != RightType.None)
                    && (FunctionManager.Instance.GetFunction("158") != null)
                    && (FunctionManager.Instance.GetFunction("158").RightType != RightType.None)
                    && (FunctionManager.Instance.GetFunction("99") != null)
                    && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "99"))
                {
                    return RightType.Override;
                }
                else
                {
                    return RightType.None;
                }
            }
        }
        #endregion

        public InputSyncSettingsModule()
        {
            // The view handlers are attached before LoadData, so they are already subscribed when
            // CurrentEntity is assigned; the save handler is hooked to the manager last.
            SyncSettingsView.SyncSettingsViewInstance.Initialized += SyncSettingsViewInstance_Initialized;
            SyncSettingsView.SyncOnLogOnProperty.Changed += SyncOnLogOnProperty_Changed;
            SyncSettingsView.SyncOnLogOutProperty.Changed += SyncOnLogOutProperty_Changed;
            this.LoadData();
            Manager.SaveExecuted += Manager_SaveExecuted;
        }

        private void SyncOnLogOutProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SyncSettings, SyncSettingsView, bool> e)
        {
            // Turning log-out sync on adds it to the mode (Device to Both, Console to
            // BothWithLogOnSync), and turning it off removes it (BothWithLogOnSync to Console,
            // Both to Device). A mode that already matches the new value is left as is.
            e.EntityView.BeginEdit();
            if (e.CurrentValue)
            {
                if (e.EntityView.ExecutionMode == TaskPVExecutionMode.Device)
                {
                    e.EntityView.ExecutionMode = TaskPVExecutionMode.Both;
                }
                else if (e.EntityView.ExecutionMode == TaskPVExecutionMode.Console)
                {
                    e.EntityView.ExecutionMode = TaskPVExecutionMode.BothWithLogOnSync;
                }
            }
            else
            {
                if (e.EntityView.ExecutionMode == TaskPVExecutionMode.BothWithLogOnSync)
                {
                    e.EntityView.ExecutionMode = TaskPVExecutionMode.Console;
                }
                else if (e.EntityView.ExecutionMode == TaskPVExecutionMode.Both)
                {
                    e.EntityView.ExecutionMode = TaskPVExecutionMode.Device;
                }
            }
        }

        private void SyncOnLogOnProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SyncSettings, SyncSettingsView, bool> e)
        {
            // Same scheme for log-on sync: on maps Device to Console and Both to
            // BothWithLogOnSync, and off maps BothWithLogOnSync to Both and Console to Device.
            // This keeps the mode consistent with the mapping used by the Initialized handler.
            e.EntityView.BeginEdit();
            if (e.CurrentValue)
            {
                if (e.EntityView.ExecutionMode == TaskPVExecutionMode.Device)
                {
                    e.EntityView.ExecutionMode = TaskPVExecutionMode.Console;
                }
                else if (e.EntityView.ExecutionMode == TaskPVExecutionMode.Both)
                {
                    e.EntityView.ExecutionMode = TaskPVExecutionMode.BothWithLogOnSync;
                }
            }
            else
            {
                if (e.EntityView.ExecutionMode == TaskPVExecutionMode.BothWithLogOnSync)
                {
                    e.EntityView.ExecutionMode = TaskPVExecutionMode.Both;
                }
                else if (e.EntityView.ExecutionMode == TaskPVExecutionMode.Console)
                {
                    e.EntityView.ExecutionMode = TaskPVExecutionMode.Device;
                }
            }
        }

        void SyncSettingsViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<SyncSettings, SyncSettingsView> e)
        {
            // Initializations caused by a description modification are ignored, so the booleans
            // are recomputed from ExecutionMode only for other triggers.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.DescriptionModification)
                return;

            // Log-on sync is part of Console and BothWithLogOnSync, and log-out sync below is part
            // of Both and BothWithLogOnSync, so Device sets both to false.
            if (e.EntityView.ExecutionMode == TaskPVExecutionMode.Console || e.EntityView.ExecutionMode == TaskPVExecutionMode.BothWithLogOnSync)
            {
                e.EntityView.SyncOnLogOn = true;
            }
            else
            {
                e.EntityView.SyncOnLogOn = false;
            }

            if (e.EntityView.ExecutionMode == TaskPVExecutionMode.Both || e.EntityView.ExecutionMode == TaskPVExecutionMode.BothWithLogOnSync)
            {
                e.EntityView.SyncOnLogOut = true;
            }
            else
            {
                e.EntityView.SyncOnLogOut = false;
            }
        }

        private void Manager_SaveExecuted(object sender, Windows.Data.ExecutedEventArgs e)
        {
            Data.BusinessResult businessResult;
            // Saved for the current setting mode; the local settings cache is updated right after,
            // only when the result has no violations.
            ServiceModel.ServiceProviderHelper<ISettingsService>.Instance.SaveSyncSettings(base.CurrentEntity, PVContextManager.CurrentSettingMode, out businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
                // Reports the failed save back to the manager through the event arguments.
                e.Success = false;
            }
            else
                SettingsManager.UpdateSettings(base.CurrentEntity);
        }

        /// <summary>
        /// Load sync settings
        /// </summary>
        public void LoadData()
        {
            // Replaces the current entity with the settings held by SettingsManager, the same
            // store that a successful save updates.
            base.CurrentEntity = SettingsManager.GetSettings<SyncSettings>();
        }

        /// <summary>
        /// Takes a year number, not a Guid. It loads the harvest years at header loading level,
        /// takes each YearId and checks whether the given number is among them.
        /// </summary>
        public Boolean IsHarvestYearExist(int harvestYearId)
        {
            LookupHarvestYearDataProvider lookupHarvestYearDataProvider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
            LookupHarvestYearFilter harvestYearFilter = new LookupHarvestYearFilter();
            harvestYearFilter.LoadingLevel = LoadingLevel.Header;

            Data.BusinessResult businessResult;
            IEnumerable<int> lstYearId = from a in lookupHarvestYearDataProvider.GetEntities(harvestYearFilter, out businessResult) select a.YearId;
            if (lstYearId.Contains(harvestYearId)) return true;

            return false;
        }
    }
}

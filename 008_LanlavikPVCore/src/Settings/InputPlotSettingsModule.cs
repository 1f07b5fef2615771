/*
 * Edits plot settings. The module loads a PlotSettings entity from SettingsManager into
 * CurrentEntity and keeps the SPE master and detail flags in step through property-changed
 * handlers. It also checks the soil analysis thresholds while validating. On the manager's save
 * event it checks the SFTP prerequisite, saves through the settings service, then refreshes the
 * cached settings, notifies listeners and updates a toolbar right. Static properties turn
 * FunctionManager function rights into RightType values that the form can use to override or show
 * its parts.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.UIContracts.Menus;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Settings.InputFieldSettings;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Settings
{
    public class InputPlotSettingsModule : UIItemModule<PlotSettings, PlotSettingsView>
    {
        #region Properties

        /// <summary>
        /// Gives ReadOnly only when IsSPEManaged is exactly 1; Nullable.Equals makes both null and
        /// 0 give None.
        /// </summary>
        [DependOn("CurrentItem.IsSPEManaged")]
        public RightType SPEKindOverrideRightType => Nullable.Equals(CurrentItem.IsSPEManaged, (short)1) ? RightType.ReadOnly : RightType.None;

        /// <summary>
        /// ReadOnly when IsOADPhytoEnable passes, otherwise Undefined.
        /// </summary>
        public static RightType OADPhytoKindOverrideType
        {
            get
            {
                return IsOADPhytoEnable() ? RightType.ReadOnly : RightType.Undefined;
            }
        }

        public static RightType OADPhytoRightType
        {
            get
            {
                // If GetFunction returns null, the ?. and ?? operators turn that into Undefined.
                return FunctionManager.Instance.GetFunction("252")?.RightType ?? RightType.Undefined;
            }
        }

        public static RightType OADAtlasRightType
        {
            get
            {
                // This right reuses the phyto function right.
                return OADPhytoRightType;
            }
        }

        public static RightType OADAvisioRightType
        {
            get
            {
                // Passes the phyto right through only when the managed country id is 32; any other
                // id gives Undefined.
                return FunctionManagerClientHelper.GetSolutionManagedCountryId(FunctionManager.Instance) == 32 ? OADPhytoRightType : RightType.Undefined;
            }
        }

        public static RightType OADPrevilisRightType
        {
            get
            {
                return FunctionManager.Instance.GetFunction("278")?.RightType ?? RightType.Undefined;
            }
        }

        public static RightType OADRimproRightType
        {
            get
            {
                return FunctionManager.Instance.GetFunction("301")?.RightType ?? RightType.Undefined;
            }
        }

        public static RightType OADMileosRightType
        {
            get
            {
                return FunctionManager.Instance.GetFunction("304")?.RightType ?? RightType.Undefined;
            }
        }

        public static RightType OADLinkOverrideType
        {
            get
            {
                // Depends on the same country id check as OADAvisioRightType, but returns ReadOnly
                // rather than a function right.
                return FunctionManagerClientHelper.GetSolutionManagedCountryId(FunctionManager.Instance) == 32 ? RightType.ReadOnly : RightType.Undefined;
            }
        }

        /// <summary>
        /// Returns false when none of the four functions has a defined right. Otherwise it returns
        /// true on an exploitation PC, or in a Server configuration, and false elsewhere. Example:
        /// phyto ReadOnly, another mobility mode and a non-Server configuration give false.
        /// </summary>
        public static bool IsOADPhytoEnable()
        {
            if (OADPhytoRightType == RightType.Undefined && OADPrevilisRightType == RightType.Undefined && OADRimproRightType == RightType.Undefined && OADMileosRightType == RightType.Undefined)
                return false;
            if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.OnExploitationPC)
                return true;
            if (ServiceProvider.Instance.CurrentConfigurationType != Lanlavik.ServiceModel.Configuration.ConfigurationType.Server)
                return false;

            return true;
        }

        public static RightType ZNTOverrideRightType
        {
            get
            {
                // Any defined right on function 95, whatever its level, is reported as ReadOnly.
                if (FunctionManager.Instance.GetFunction("95").RightType != RightType.Undefined)
                {
                    return RightType.ReadOnly;
                }
                return RightType.Undefined;
            }
        }

        public static RightType DairyCowsGrazingPressureManagementRightType
        {
            get
            {
                // As with ZNTOverrideRightType, any defined right on the function becomes
                // ReadOnly.
                return (FunctionManager.Instance.GetFunction("10486").RightType == RightType.Undefined) ? RightType.Undefined : RightType.ReadOnly;
            }
        }

        public static RightType SendOnSFTPTracaEditionRightType
        {
            get
            {
                // Both functions 306 and 10585 must report exactly ReadOnly. Any other value on
                // either one gives Undefined.
                if (FunctionManager.Instance.GetFunction("306").RightType.Equals(RightType.ReadOnly))
                {
                    if (FunctionManager.Instance.GetFunction("10585").RightType.Equals(RightType.ReadOnly))
                    {
                        return RightType.ReadOnly;
                    }
                }
                return RightType.Undefined;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The default constructor always loads the settings.
        /// </summary>
        public InputPlotSettingsModule()
            : this(true)
        {
        }

        /// <summary>
        /// When withLoadData is false, this constructor leaves CurrentEntity unset.
        /// </summary>
        public InputPlotSettingsModule(bool withLoadData)
        {
            PlotSettingsView.IsSPEManagedProperty.Changed += IsSPEManagedProperty_Changed;
            PlotSettingsView.IsSPEManureManagedProperty.Changed += IsSPEDetailManagedProperty_Changed;
            PlotSettingsView.IsSPELiquidManureManagedProperty.Changed += IsSPEDetailManagedProperty_Changed;
            PlotSettingsView.IsSPEOtherManagedProperty.Changed += IsSPEDetailManagedProperty_Changed;
            PlotUserSettingsView.PlotUserSettingsViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<PlotUserSettings, PlotUserSettingsView>>(PlotUserSettingsViewInstance_Validating);

            // The save runs from the manager's SaveExecuted event. The handler reports the outcome
            // through e.Success and the business result.
            Manager.SaveExecuted += Manager_SaveExecuted;

            if (withLoadData)
                LoadData();
        }

        /// <summary>
        /// The three detail flags share this handler. Once all three equal 0, the master flag
        /// IsSPEManaged is cleared. A null detail flag does not compare equal to 0, so it keeps the
        /// master flag as it is.
        /// </summary>
        private void IsSPEDetailManagedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSettings, PlotSettingsView, Nullable<Int16>> e)
        {
            if (e.EntityView.IsSPEManureManaged == 0 && e.EntityView.IsSPELiquidManureManaged == 0 && e.EntityView.IsSPEOtherManaged == 0)
                e.EntityView.IsSPEManaged = 0;
        }
        #endregion

        #region Methods
        private void LoadData()
        {
            // Uses the plot settings held by SettingsManager; Manager_SaveExecuted writes them
            // back with UpdateSettings after a save without violations.
            CurrentEntity = SettingsManager.GetSettings<PlotSettings>();
        }

        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult;
            // Group printing is loaded only to see whether SFTP settings exist. This call also
            // creates the businessResult that the SFTP check adds its error to.
            var groupPrintingSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadGroupPrinting(PVContextLevel.Organism, out businessResult);

            // Example: traceability SFTP sending is on but SFTPSettings is null. A Required error
            // is added on that property, HasViolations becomes true, and the save is skipped.
            if (CurrentEntity.IsSendOnSFTPTracabilityEdition && groupPrintingSettings.SFTPSettings == null)
            {
                businessResult.AddError<Nullable<bool>>(() => CurrentItem.IsSendOnSFTPTracabilityEdition, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.Message.PlotSettingsSendOnSFTPTracabilityEditionMsg");
            }
            if (businessResult.HasViolations())
            {
                // The save is cancelled here, and the violations still reach CheckBusinessResult
                // at the end.
                e.Success = false;
            }
            else
            {
                // The service reports its violations in a new result (the load's had none).
                ServiceProviderHelper<ISettingsService>.Instance.SavePlot(CurrentEntity, PVContextManager.CurrentSettingMode, out businessResult);

                if (businessResult.HasViolations())
                {
                    // The cache update, notification and the toolbar update below run only after a
                    // save with no violations.
                    ThrowBusinessResult(businessResult);
                }
                else
                {
                    // The cache is refreshed before the notification, which carries the same
                    // CurrentEntity in its Settings.
                    SettingsManager.UpdateSettings(CurrentEntity);
                    var eventArgs = new PlotSettingsNotifierEventArgs
                    {
                        Settings = CurrentEntity
                    };

                    InstanceFor(SettingsNotifierDescriptions.PlotSettingsNotifierDescription).Notify(eventArgs);
                    // The toolbar report right follows the saved flag: ReadOnly when dairy cow
                    // grazing pressure is managed, otherwise Undefined.
                    ToolBarRightsManager.Instance.DairyCowsGrazingPressureIndicatorsReportRightType = (CurrentEntity.IsDairyCowsGrazingPressureManaged) ? RightType.ReadOnly : RightType.Undefined;
                }
            }

            // Runs on every path with the result that is current at that point: the load result,
            // with or without the SFTP error, or the save result.
            CheckBusinessResult(businessResult);
        }

        private void PlotUserSettingsViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PlotUserSettings, PlotUserSettingsView> e)
        {
            // si un des deux seuils est null, on ne fait pas de contrôle de cohérence
            if (e.EntityView.SoilAnalysisVigilanceThreshold == null || e.EntityView.SoilAnalysisAlertThreshold == null)
                return;

            // Both thresholds are non-null past the early return, so .Value reads a real number.
            int vigilanceThreshold = e.EntityView.SoilAnalysisVigilanceThreshold.Value;
            int alertThreshold = e.EntityView.SoilAnalysisAlertThreshold.Value;
            # region Lauch Erreur
            // The vigilance threshold must be strictly below the alert threshold. For example, 10
            // and 20 pass, while 20 and 20 or 30 and 20 put the same Consistency error on both
            // properties, with both values as message arguments.
            if (vigilanceThreshold >= alertThreshold)
            {
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["SoilAnalysisVigilanceThreshold"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Settings.Message.SoilAnalysisThresholdsConsistency", vigilanceThreshold, alertThreshold);

                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["SoilAnalysisAlertThreshold"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Settings.Message.SoilAnalysisThresholdsConsistency", vigilanceThreshold, alertThreshold);
            }
            # endregion
        }

        /// <summary>
        /// A change to 0 clears all three detail flags. Any other value, null included, sets manure
        /// and liquid manure to 1 and leaves the other flag unchanged.
        /// </summary>
        private void IsSPEManagedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotSettings, PlotSettingsView, Nullable<Int16>> e)
        {
            if (e.CurrentValue == 0)
            {
                e.EntityView.IsSPEManureManaged = 0;
                e.EntityView.IsSPELiquidManureManaged = 0;
                e.EntityView.IsSPEOtherManaged = 0;
            }
            else
            {
                e.EntityView.IsSPEManureManaged = 1;
                e.EntityView.IsSPELiquidManureManaged = 1;
            }
        }

        /// <summary>
        /// These Has* properties report whether a function has any defined right, for the same
        /// function codes as the OAD rights above.
        /// </summary>
        public static bool HasOADPhytoRightType
        {
            get
            {
                return FunctionManager.Instance.GetFunction("252").RightType != RightType.Undefined;
            }
        }

        public static bool HasOADPrevilisRightType
        {
            get
            {
                return FunctionManager.Instance.GetFunction("278").RightType != RightType.Undefined;
            }
        }

        public static bool HasOADRimproRightType
        {
            get
            {
                return FunctionManager.Instance.GetFunction("301").RightType != RightType.Undefined;
            }
        }

        public static bool HasOADMileosRightType
        {
            get
            {
                return FunctionManager.Instance.GetFunction("304").RightType != RightType.Undefined;
            }
        }

        public static RightType SoilAnalysisRightType
        {
            get
            {
                // ReadOnly is returned only when both functions report ReadOnly.
                if (FunctionManager.Instance.GetFunction("118").RightType != RightType.ReadOnly)
                    return RightType.Undefined;
                if (FunctionManager.Instance.GetFunction("C_ClientSettings").RightType != RightType.ReadOnly)
                    return RightType.Undefined;
                return RightType.ReadOnly;
            }
        }
        #endregion
    }
}

/*
 * Builds the JsonSetting object for the mobile application from six domain-level settings loaders,
 * the user's function rights, a demo flag and a password expiration date. Execute runs the
 * required order: Reset creates an empty Settings and clears the cached settings, LoadSettings
 * fills the six cached settings objects and throws on the first failed load, and
 * CompleteJsonSettings copies them into Settings. The Complete methods write into the Settings
 * instance made by Reset, so calling them before Reset hits a null Settings. They also read the
 * cached settings, so LoadSettings must run before them. The loaders can be injected, or they
 * default to the DAL services.
 */
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using System;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Charge les paramétrages pour l'application.
    /// </summary>
    public sealed class JsonSettingsBuilder
    {
        /// <summary>
        /// Each loader is called once per LoadSettings call, always at the domain context level,
        /// and its result is cast to the matching settings type.
        /// </summary>
        private readonly ISettingsLoader _diagnosisDomainSettingsLoader;
        private readonly ISettingsLoader _actionDomainSettingsLoader;
        private readonly ISettingsLoader _actionUserSettingsLoader;
        private readonly ISettingsLoader _plotSettingsLoader;
        private readonly ISettingsLoader _syncSettingsLoader;
        private readonly ISettingsLoader _defaultFilterSettingsLoader;
        /// <summary>
        /// Source of the user's rights, read by the rights methods when they fill Settings.
        /// </summary>
        private readonly FunctionManager _functionManager;
        /// <summary>
        /// Copied unchanged into Settings.IsDemo.
        /// </summary>
        private readonly bool _isDemo;
        /// <summary>
        /// May be null; it is formatted as an ISO date into Settings.PasswordExpirationDate.
        /// </summary>
        private readonly DateTime? _passwordExpirationDate;

        /// <summary>
        /// The settings fields hold the results of LoadSettings, are exposed read-only, and are set
        /// back to null by Reset.
        /// </summary>
        private DiagnosisDomainSettings _diagnosisDomainSettings;
        public DiagnosisDomainSettings DiagnosisDomainSettings { get { return _diagnosisDomainSettings; } }
        private ActionDomainSettings _actionDomainSettings;
        public ActionDomainSettings ActionDomainSettings { get { return _actionDomainSettings; } }
        private ActionUserSettings _actionUserSettings;
        public ActionUserSettings ActionUserSettings { get { return _actionUserSettings; } }
        private PlotSettings _plotSettings;
        public PlotSettings PlotSettings { get { return _plotSettings; } }
        private SyncSettings _syncSettings;
        public SyncSettings SyncSettings { get { return _syncSettings; } }
        private DefaultFilterSettings _defaultFilterSettings;
        public DefaultFilterSettings DefaultFilterSettings { get { return _defaultFilterSettings; } }
        /// <summary>
        /// Each load attempt overwrites this with the outcome of that load, so after a failed
        /// LoadSettings it is true.
        /// </summary>
        public bool HasError { get; private set; }
        /// <summary>
        /// Reset replaces this with a fresh JsonSetting, and every Complete method writes into that
        /// instance.
        /// </summary>
        public JsonSetting Settings { get; private set; }

        public JsonSettingsBuilder(
            ISettingsLoader diagnosisDomainSettingsLoader,
            ISettingsLoader actionDomainSettingsLoader,
            ISettingsLoader actionUserSettingsLoader,
            ISettingsLoader plotSettingsLoader,
            ISettingsLoader syncSettingsLoader,
            ISettingsLoader defaultFilterSettingsLoader,
            FunctionManager functionManager,
            bool isDemo,
            DateTime? passwordExpirationDate)
        {
            this._diagnosisDomainSettingsLoader = diagnosisDomainSettingsLoader;
            this._actionDomainSettingsLoader = actionDomainSettingsLoader;
            this._actionUserSettingsLoader = actionUserSettingsLoader;
            this._plotSettingsLoader = plotSettingsLoader;
            this._syncSettingsLoader = syncSettingsLoader;
            this._defaultFilterSettingsLoader = defaultFilterSettingsLoader;
            this._functionManager = functionManager;
            this._isDemo = isDemo;
            this._passwordExpirationDate = passwordExpirationDate;
        }

        /// <summary>
        /// Uses a new DAL service instance as the loader for each of the six settings kinds.
        /// </summary>
        public JsonSettingsBuilder(
            FunctionManager functionManager,
            bool isDemo,
            DateTime? passwordExpirationDate)
            : this(
                  new DiagnosisDomainSettingsDalService(),
                  new ActionDomainSettingsDalService(),
                  new ActionUserSettingsDalService(),
                  new PlotSettingsDalService(),
                  new SyncSettingsDalService(),
                  new DefaultFilterSettingsDalService(),
                  functionManager,
                  isDemo,
                  passwordExpirationDate)
        {
        }

        /// <summary>
        /// Reset to default state
        /// </summary>
        public void Reset()
        {
            // Reset results
            this.HasError = false;
            // Reset builds a new object instead of clearing fields, so a Settings instance handed
            // out earlier keeps its values.
            this.Settings = new JsonSetting();

            // Reset Settings 
            this._diagnosisDomainSettings = null;
            this._actionDomainSettings = null;
            this._actionUserSettings = null;
            this._plotSettings = null;
            this._syncSettings = null;
            this._defaultFilterSettings = null;
        }

        /// <summary>
        /// Loads at the domain level and casts with as, so an object of another type gives null
        /// settings without raising an error. HasError mirrors the business result, and the method
        /// returns its negation so that it can drive the short-circuit chain in LoadSettings.
        /// </summary>
        private bool TryLoadSettings<T>(out T settings, ISettingsLoader settingsLoader) where T : class
        {
            settings = settingsLoader.LoadSettings(PVContextLevel.Domain, out var br) as T;
            this.HasError = !br.IsSuccess;
            return !this.HasError;
        }
        /// <summary>
        /// Loads the settings.
        /// </summary>
        public void LoadSettings()
        {
            // The || chain stops at the first failed load. For example, if the action domain load
            // fails, the four later loaders are never called and their fields stay null after
            // Reset, while HasError is still true when the exception is thrown.
            if (!TryLoadSettings(out this._diagnosisDomainSettings, this._diagnosisDomainSettingsLoader) ||
                !TryLoadSettings(out this._actionDomainSettings, this._actionDomainSettingsLoader) ||
                !TryLoadSettings(out this._actionUserSettings, this._actionUserSettingsLoader) ||
                !TryLoadSettings(out this._plotSettings, this._plotSettingsLoader) ||
                !TryLoadSettings(out this._syncSettings, this._syncSettingsLoader) ||
                !TryLoadSettings(out this._defaultFilterSettings, this._defaultFilterSettingsLoader))
            {
                // Thrown without a message; the failing business result is not passed on.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Completes the json settings.
        /// </summary>
        public void CompleteJsonSettings()
        {
            // The guard skips all copying when a load failed, which leaves Settings as Reset made
            // it.
            if (!this.HasError)
            {
                // Ordering matters only where methods share data: the rights step reads the plot
                // settings for OADPhytoKinds, so plot settings must already be loaded.
                CompleteJsonSettingsFromDiagnosisDomainSettings();
                CompleteJsonSettingsFromActionDomainSettings();
                CompleteJsonSettingsFromActionUserSettings();
                CompleteJsonSettingsFromSyncSettings();
                CompleteJsonSettingsFromDefaultFilterSettings();
                CompleteJsonSettingsFromPlotSettings();
                CompleteJsonSettingsFromRights();
                CompleteJsonSettingsOtherProperties();
            }
        }

        /// <summary>
        /// Completes the json settings from diagnosis domain settings.
        /// </summary>
        public void CompleteJsonSettingsFromDiagnosisDomainSettings()
        {
            // The stored flags are integers, and only the value 1 maps to true, so 0, 2 or any
            // other value gives false. IsMinimalDose and IsSpecificationDiagnosticsChecked are
            // already booleans and are copied directly, and the reentry delay flag feeds
            // IsDRECheck.
            Settings.IsSupplyAuthorizationCheck = this._diagnosisDomainSettings.IsSupplyAuthorizationCheck == 1 ? true : false;
            Settings.IsMixtureCheck = this._diagnosisDomainSettings.IsMixtureCheck == 1 ? true : false;
            Settings.IsApprovalDoseCheck = this._diagnosisDomainSettings.IsApprovalDoseCheck == 1 ? true : false;
            Settings.IsActionDiagnosisPhytoActive = this._diagnosisDomainSettings.IsActionDiagnosisPhytoActive == 1 ? true : false;
            Settings.IsDARCheck = this._diagnosisDomainSettings.IsDARCheck == 1 ? true : false;
            Settings.IsDRECheck = this._diagnosisDomainSettings.IsReentryDelayCheck == 1 ? true : false;
            Settings.IsMinimalDoseDiagnosisEnabled = this._diagnosisDomainSettings.IsMinimalDose;
            Settings.IsZntDiagnosisEnabled = this._diagnosisDomainSettings.IsZNTCheck == 1;
            Settings.IsActiveSubstanceDiagnosisEnabled = this._diagnosisDomainSettings.IsActiveSubstanceCheck == 1;
            Settings.IsApplicationMaxNumberDiagnosisEnabled = this._diagnosisDomainSettings.IsApplicationMaxNumberCheck == 1;
            Settings.IsSpecificationDiagnosticsEnabled = this._diagnosisDomainSettings.IsSpecificationDiagnosticsChecked;
        }

        /// <summary>
        /// Completes the json settings from action domain settings.
        /// </summary>
        public void CompleteJsonSettingsFromActionDomainSettings()
        {
            // The yield flags follow the same 1-means-true rule, while the ending date input and
            // the complete-realized option are copied unchanged.
            Settings.IsHarvestYieldKept = this._actionDomainSettings.IsHarvestYieldKept == 1 ? true : false;
            Settings.IsSupplyYieldKept = this._actionDomainSettings.IsSupplyYieldKept == 1 ? true : false;
            Settings.EndingDateInput = this._actionDomainSettings.EndingDateInput;
            Settings.CompleteRealizedWithPlanned = this._actionDomainSettings.CompleteRealizedWithPlanned;
        }

        /// <summary>
        /// Completes the json settings from action user settings.
        /// </summary>
        public void CompleteJsonSettingsFromActionUserSettings()
        {
            // The same 1-means-true rule applies to showing unlicensed products and targets.
            Settings.IsUnlicensedPhytoShowed = this._actionUserSettings.IsUnlicensedPhytoShowed == 1 ? true : false;
            Settings.IsUnlicensedTargetShowed = this._actionUserSettings.IsUnlicensedTargetShowed == 1 ? true : false;

            // Meteus
            if (this._actionUserSettings.MeteusSettings != null)
            {
                // A null or empty email becomes an empty string, so the output never carries null
                // here.
                this.Settings.MeteusEmail = string.IsNullOrEmpty(this._actionUserSettings.MeteusSettings.Email) ? string.Empty : this._actionUserSettings.MeteusSettings.Email;
                // The password, or an empty string when it is null, is encrypted by
                // AESEncodingHelper and Base64-encoded. The encoding name sent alongside it tells
                // the receiver how to read the value. When MeteusSettings is null, all three
                // Meteus fields keep their values from Reset.
                this.Settings.MeteusPassword = Convert.ToBase64String(new AESEncodingHelper().Encrypt(this._actionUserSettings.MeteusSettings.Password
                    ?? string.Empty));
                this.Settings.MeteusPasswordEncoding = "Aes";
            }
        }

        /// <summary>
        /// Completes the json settings from sync settings.
        /// </summary>
        public void CompleteJsonSettingsFromSyncSettings()
        {
            // Sync settings are the only settings checked for null here. Without them, realized
            // actions are not read-only and both filter dates stay as Reset left them.
            if (this._syncSettings == null)
            {
                Settings.IsRealizedActionReadonly = false;
                return;
            }

            Settings.IsRealizedActionReadonly = this._syncSettings.IsRealizedActionReadonly;
            // Each filter bound is sent as an ISO-formatted string only when it is set; a missing
            // bound is sent as null.
            Settings.StartingActionFilterDate = this._syncSettings.StartingActionFilterDate == null ? null : Common.JSONHelper.GetIsoFormatDate(this._syncSettings.StartingActionFilterDate);
            Settings.EndingActionFilterDate = this._syncSettings.EndingActionFilterDate == null ? null : Common.JSONHelper.GetIsoFormatDate(this._syncSettings.EndingActionFilterDate);
        }

        /// <summary>
        /// Completes the json settings from default filter settings.
        /// </summary>
        public void CompleteJsonSettingsFromDefaultFilterSettings()
        {
            // One flag drives all three values: when DisplayOnlyVisibleInList is true, hidden
            // equipment, labour and supplies are not shown, and when it is false they are all
            // shown.
            Settings.ShowHiddenEquipment = !this._defaultFilterSettings.DisplayOnlyVisibleInList;
            Settings.ShowHiddenLabour = !this._defaultFilterSettings.DisplayOnlyVisibleInList;
            Settings.ShowHiddenSupply = !this._defaultFilterSettings.DisplayOnlyVisibleInList;
        }

        #region Plot

        public void CompleteJsonSettingsFromPlotSettings()
        {
            // The undersown and secondary crop flags follow the 1-means-true rule.
            this.Settings.ShowIntermediateCrop = this._plotSettings.IsUndersownCropsManaged == 1;
            this.Settings.ShowSecondaryCrop = this._plotSettings.IsSecondaryCropsManaged == 1;
        }
        #endregion

        #region Rights

        public void CompleteJsonSettingsFromRights()
        {
            // The four supply right levels are set first from their function definitions, and then
            // the boolean rights are evaluated through RightHelper.
            SetFertiRight();
            SetOtherSupplyRight();
            SetSeedRight();
            SetPhytoRight();

            RightHelper rightHelper = new RightHelper(this._functionManager);
            // Supply display is on when the user holds a level of right on any one of the seven
            // fertilizer, phyto, seed or other-supply rights.
            Settings.SupplyDisplay = rightHelper.HasRight(RightsList.FertilizerFarmGroupRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual) ||
                                     rightHelper.HasRight(RightsList.FertilizerDomainRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual) ||
                                     rightHelper.HasRight(RightsList.SeedFarmGroupRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual) ||
                                     rightHelper.HasRight(RightsList.PhytoDomainRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual) ||
                                     rightHelper.HasRight(RightsList.SeedDomainRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual) ||
                                     rightHelper.HasRight(RightsList.OtherSupplyDomainRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual) ||
                                     rightHelper.HasRight(RightsList.OtherSupplyFarmGroupRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.EquipmentDisplay = rightHelper.HasRight(RightsList.EquipmentCompanyRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual) || rightHelper.HasRight(RightsList.EquipmentFarmGroupRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.Fertilizing = rightHelper.HasRight(RightsList.FertiModuleRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.MeteusRight = rightHelper.HasRight(RightsList.MeteusRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.FarmLaborDisplay = rightHelper.HasRight(RightsList.CompanyLaborRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual) || rightHelper.HasRight(RightsList.FarmLaborRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            // Rights checked with RightType.Licence test for a licence, while the others test a
            // level of right using GreaterOrEqual.
            Settings.TargetDisplay = rightHelper.HasRight(RightsList.TargetRight, RightType.Licence);
            Settings.HarvestRight = rightHelper.HasRight(RightsList.HarvestRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.MapRight = rightHelper.HasRight(RightsList.MapModuleRight, RightType.Licence);
            Settings.UsedLimitedRight = rightHelper.HasRight(RightsList.UseInReadOnlyRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.SupplyStockRight = rightHelper.HasRight(RightsList.SupplyStockMobileRight, RightType.Licence);
            Settings.EconomicRight = rightHelper.HasRight(RightsList.ManageEconomicRight, RightType.Licence);
            Settings.SmartphoneMapRight = rightHelper.HasRight(RightsList.MapMobileRight, RightType.Licence);
            Settings.PlotRight = rightHelper.HasRight(RightsList.PlotRight, RightType.Licence, Common.RelationalOperator.GreaterOrEqual);
            Settings.UsedElementsRight = rightHelper.HasRight(RightsList.ManageUsedConceptsRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.MobileOnlyRight = rightHelper.HasRight(RightsList.MobileOnlyRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.ManageLabourEquipRight = rightHelper.HasRight(RightsList.ManageFarmLaborAndEquipmentMobileRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.ManageWeatherRight = rightHelper.HasRight(RightsList.ManageWeatherForecastsMobileRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            // This needs both Previlis licences and plot settings that list the Mildiou phyto
            // kind, so it depends on the plot settings having been loaded.
            Settings.HasOADPrevilisRight = rightHelper.HasRight(RightsList.OADPrevilisMobileRight, RightType.Licence) && rightHelper.HasRight(RightsList.OADPrevilisRight, RightType.Licence) && this._plotSettings.OADPhytoKinds.Contains(Common.Parcels.Plot.OADPhytoKind.Mildiou);
            Settings.HasOADRimproRight = rightHelper.HasRight(RightsList.OADRIMproVinesRight, RightType.Licence);
            Settings.SpotifarmRight = rightHelper.HasRight(RightsList.SpotifarmLinkRight, RightType.Licence);
            Settings.PlotTraceabilityClosureRight = rightHelper.HasRight(RightsList.CloseTraceabilityRight, RightType.Licence);
            Settings.EasyTrackRight = rightHelper.HasRight(RightsList.EasyTrackLinkRight, RightType.Licence);
            Settings.IsPACManaged = rightHelper.HasRight(RightsList.PACAgriRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.HasMileosRight = rightHelper.HasRight(RightsList.OADMileosRight, RightType.Licence);
            Settings.IsletRight = rightHelper.HasRight(RightsList.IsletRight, RightType.LevelOfRight, Common.RelationalOperator.GreaterOrEqual);
            Settings.DocumentRight = rightHelper.HasRight(RightsList.ManageDocumentRight, RightType.Licence);

            // The action right is sent as the integer value of its right kind, taken from the
            // FunctionPV that the function manager returns.
            Settings.ActionRight = (int)((FunctionPV)this._functionManager.GetFunction(RightsList.ActionRight)).GetRightKind();
            Settings.HasRightOnAllActions = rightHelper.HasRight(RightsList.SeeAllActionsRight, RightType.Licence);

        }
        /// <summary>
        /// Creation is checked before AddFromReferential, so a function that reports both gets
        /// Creation, and anything else falls back to Consultation. The other three Set methods use
        /// the same order for their own rights.
        /// </summary>
        public void SetFertiRight()
        {
            var functionPVFerti = (FunctionPV)_functionManager.GetFunction(RightsList.FertilizerFarmGroupRight);
            if (functionPVFerti.IsRightTypeCreation())
            {
                this.Settings.FertiRight = Common.Mobility.SmartSync.Right.Creation;
            }
            else if (functionPVFerti.IsRightTypeAddFromReferential())
            {
                this.Settings.FertiRight = Common.Mobility.SmartSync.Right.ContributionRepository;
            }
            else
            {
                this.Settings.FertiRight = Common.Mobility.SmartSync.Right.Consultation;
            }
        }
        /// <summary>
        /// Reads the farm-group other-supply function rather than the domain-level one.
        /// </summary>
        public void SetOtherSupplyRight()
        {
            var functionPV = (FunctionPV)_functionManager.GetFunction(RightsList.OtherSupplyFarmGroupRight);
            if (functionPV.IsRightTypeCreation())
            {
                this.Settings.OtherSupplyRight = Common.Mobility.SmartSync.Right.Creation;
            }
            else if (functionPV.IsRightTypeAddFromReferential())
            {
                this.Settings.OtherSupplyRight = Common.Mobility.SmartSync.Right.ContributionRepository;
            }
            else
            {
                this.Settings.OtherSupplyRight = Common.Mobility.SmartSync.Right.Consultation;
            }
        }
        /// <summary>
        /// Reads the farm-group seed function.
        /// </summary>
        public void SetSeedRight()
        {
            var functionPV = (FunctionPV)_functionManager.GetFunction(RightsList.SeedFarmGroupRight);
            if (functionPV.IsRightTypeCreation())
            {
                this.Settings.SeedRight = Common.Mobility.SmartSync.Right.Creation;
            }
            else if (functionPV.IsRightTypeAddFromReferential())
            {
                this.Settings.SeedRight = Common.Mobility.SmartSync.Right.ContributionRepository;
            }
            else
            {
                this.Settings.SeedRight = Common.Mobility.SmartSync.Right.Consultation;
            }
        }
        /// <summary>
        /// Reads the domain-level phyto function, unlike the farm-group functions used for
        /// fertilizer, seed and other supplies.
        /// </summary>
        public void SetPhytoRight()
        {
            var functionPV = (FunctionPV)_functionManager.GetFunction(RightsList.PhytoDomainRight);
            if (functionPV.IsRightTypeCreation())
            {
                this.Settings.PhytoRight = Common.Mobility.SmartSync.Right.Creation;
            }
            else if (functionPV.IsRightTypeAddFromReferential())
            {
                this.Settings.PhytoRight = Common.Mobility.SmartSync.Right.ContributionRepository;
            }
            else
            {
                this.Settings.PhytoRight = Common.Mobility.SmartSync.Right.Consultation;
            }
        }
        public void CompleteJsonSettingsOtherProperties()
        {
            // These values are constants and do not depend on the loaded settings or the rights.
            Settings.MixtureDisplay = "2";
            Settings.ShowMainCrop = true;
            Settings.IsDemo = this._isDemo;
            // The expiration date may be null, and GetIsoFormatDate receives it as given.
            Settings.PasswordExpirationDate = Common.JSONHelper.GetIsoFormatDate(this._passwordExpirationDate);
        }
        #endregion Rights

        #region Public
        /// <summary>
        /// Execute cela revient à éxecute la séquence suivante:
        /// Reset()
        /// LoadSettings()
        /// CompleteJsonSettings()
        /// </summary>
        public void Execute()
        {
            // Reset must come first so that Settings exists and stale cached settings are cleared.
            // If LoadSettings throws, CompleteJsonSettings is never reached and the exception
            // leaves Execute.
            this.Reset();
            this.LoadSettings();
            this.CompleteJsonSettings();
        }
        #endregion Public
    }
}

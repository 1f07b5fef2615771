/*
 * Holds the flags and options sent to the mobile application in one settings element. Most members
 * are plain booleans, so a flag missing from the JSON reads as false. Four supply-related rights
 * use SmartSync.Right instead of a boolean, and dates stay as strings.
 */
namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>The settings and rights sent to the mobile application (one element of JsonFolderDataExchange.Settings).</summary>
    public class JsonSetting
    {
        /// <summary>
        /// An int rather than a bool, unlike the other rights; its values are not interpreted here,
        /// and it reads 0 when absent.
        /// </summary>
        public int ActionRight { get; set; }

        public bool HarvestRight { get; set; }

        public bool EconomicRight { get; set; }

        public bool DocumentRight { get; set; }

        public bool CompleteRealizedWithPlanned { get; set; }

        public bool EasyTrackRight { get; set; }

        /// <summary>
        /// Kept as a string, as StartingActionFilterDate is; any parsing is left to whoever reads
        /// the setting.
        /// </summary>
        public string EndingActionFilterDate { get; set; }

        public bool EndingDateInput { get; set; }

        public bool EquipmentDisplay { get; set; }

        public bool FarmLaborDisplay { get; set; }

        /// <summary>
        /// SmartSync.Right, like OtherSupplyRight, PhytoRight and SeedRight; each takes that type's
        /// default when the JSON omits it.
        /// </summary>
        public SmartSync.Right FertiRight { get; set; }

        public bool Fertilizing { get; set; }

        public bool HasMileosRight { get; set; }

        public bool HasOADPrevilisRight { get; set; }

        public bool HasOADRimproRight { get; set; }

        /// <summary>
        /// Set independently of ActionRight; this class does not keep the two consistent.
        /// </summary>
        public bool HasRightOnAllActions { get; set; }

        public bool IsActionDiagnosisPhytoActive { get; set; }

        public bool IsActiveSubstanceDiagnosisEnabled { get; set; }

        public bool IsApplicationMaxNumberDiagnosisEnabled { get; set; }

        public bool IsApprovalDoseCheck { get; set; }

        public bool IsDARCheck { get; set; }

        public bool IsDRECheck { get; set; }

        public bool IsDemo { get; set; }

        public bool IsHarvestYieldKept { get; set; }

        public bool IsMinimalDoseDiagnosisEnabled { get; set; }

        public bool IsMixtureCheck { get; set; }

        public bool IsPACManaged { get; set; }

        public bool IsRealizedActionReadonly { get; set; }

        public bool IsSpecificationDiagnosticsEnabled { get; set; }

        public bool IsSupplyAuthorizationCheck { get; set; }

        public bool IsSupplyYieldKept { get; set; }

        public bool IsUnlicensedPhytoShowed { get; set; }

        public bool IsUnlicensedTargetShowed { get; set; }

        public bool IsZntDiagnosisEnabled { get; set; }

        public bool IsletRight { get; set; }

        public bool ManageLabourEquipRight { get; set; }

        public bool ManageWeatherRight { get; set; }

        public bool MapRight { get; set; }

        public string MeteusEmail { get; set; }

        public string MeteusPassword { get; set; }

        public string MeteusPasswordEncoding { get; set; }

        public bool MeteusRight { get; set; }

        /// <summary>
        /// A string, though the neighbouring Display members are booleans.
        /// </summary>
        public string MixtureDisplay { get; set; }

        public bool MobileOnlyRight { get; set; }

        public SmartSync.Right OtherSupplyRight { get; set; }

        /// <summary>
        /// A string like the other dates here, so no date format is enforced by this class.
        /// </summary>
        public string PasswordExpirationDate { get; set; }

        public SmartSync.Right PhytoRight { get; set; }

        public bool PlotRight { get; set; }

        public bool PlotTraceabilityClosureRight { get; set; }

        public SmartSync.Right SeedRight { get; set; }

        public bool ShowHiddenEquipment { get; set; }

        public bool ShowHiddenLabour { get; set; }

        public bool ShowHiddenSupply { get; set; }

        /// <summary>
        /// ShowIntermediateCrop, ShowMainCrop and ShowSecondaryCrop are independent flags; nothing
        /// here keeps at least one of them true.
        /// </summary>
        public bool ShowIntermediateCrop { get; set; }

        public bool ShowMainCrop { get; set; }

        public bool ShowSecondaryCrop { get; set; }

        public bool SmartphoneMapRight { get; set; }

        public bool SpotifarmRight { get; set; }

        public string StartingActionFilterDate { get; set; }

        public bool SupplyDisplay { get; set; }

        public bool SupplyStockRight { get; set; }

        public bool TargetDisplay { get; set; }

        /// <summary>
        /// Independent of UsedLimitedRight; the class does not keep the two flags consistent.
        /// </summary>
        public bool UsedElementsRight { get; set; }

        public bool UsedLimitedRight { get; set; }
    }
}

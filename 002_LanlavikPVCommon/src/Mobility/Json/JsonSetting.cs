namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>The settings and rights sent to the mobile application (one element of JsonFolderDataExchange.Settings).</summary>
    public class JsonSetting
    {
        public int ActionRight { get; set; }

        public bool HarvestRight { get; set; }

        public bool EconomicRight { get; set; }

        public bool DocumentRight { get; set; }

        public bool CompleteRealizedWithPlanned { get; set; }

        public string EasyTrackRight { get; set; }

        public string EndingActionFilterDate { get; set; }

        public bool EndingDateInput { get; set; }

        public string EquipmentDisplay { get; set; }

        public string FarmLaborDisplay { get; set; }

        public string FertiRight { get; set; }

        public string Fertilizing { get; set; }

        public bool HasMileosRight { get; set; }

        public bool HasOADPrevilisRight { get; set; }

        public bool HasOADRimproRight { get; set; }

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

        public string IsletRight { get; set; }

        public string ManageLabourEquipRight { get; set; }

        public string ManageWeatherRight { get; set; }

        public string MapRight { get; set; }

        public string MeteusEmail { get; set; }

        public string MeteusPassword { get; set; }

        public string MeteusPasswordEncoding { get; set; }

        public string MeteusRight { get; set; }

        public string MixtureDisplay { get; set; }

        public string MobileOnlyRight { get; set; }

        public string OtherSupplyRight { get; set; }

        public string PasswordExpirationDate { get; set; }

        public string PhytoRight { get; set; }

        public string PlotRight { get; set; }

        public string PlotTraceabilityClosureRight { get; set; }

        public string SeedRight { get; set; }

        public bool ShowHiddenEquipment { get; set; }

        public bool ShowHiddenLabour { get; set; }

        public bool ShowHiddenSupply { get; set; }

        public bool ShowIntermediateCrop { get; set; }

        public bool ShowMainCrop { get; set; }

        public bool ShowSecondaryCrop { get; set; }

        public string SmartphoneMapRight { get; set; }

        public string SpotifarmRight { get; set; }

        public string StartingActionFilterDate { get; set; }

        public string SupplyDisplay { get; set; }

        public string SupplyStockRight { get; set; }

        public string TargetDisplay { get; set; }

        public string UsedElementsRight { get; set; }

        public string UsedLimitedRight { get; set; }
    }
}

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Action settings written in the PCFormatActionSetting nodes of the PC format (the Id attribute holds the member's data value).</summary>
    public enum PCFormatActionSettingPropertyValue
    {
        ActionStatus,
        EndingActionFilterDate,
        EndingDateInput,
        IsActionDiagnosisPhytoActive,
        IsApplicationMaxNumberCheck,
        IsApprovalDoseCheck,
        IsHarvestYieldKept,
        IsMixtureCheck,
        IsRealizedActionReadonly,
        IsSecondaryCropsManaged,
        IsSupplyAuthorizationCheck,
        IsSupplyYieldKept,
        IsUndersownCropsManaged,
        IsUnlicensedPhytoShowed,
        IsUnlicensedTargetShowed,
        MeteusEmail,
        MeteusKeyVersion,
        MeteusPassword,
        StartingActionFilterDate
    }
}

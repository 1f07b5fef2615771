using System;

namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>
    /// The families of diagnoses; each DiagnosisKind names its family with a MasterEnumValue attribute, and the
    /// diagnosis manager runs each family requested through its own service.
    /// </summary>
    [Flags]
    public enum DiagnosisCategory
    {
        None = 0,
        Phyto = 1,
        Fertilizing = 2,
        SupplyApproval = 4,
        PAC = 8,
        OAD = 16,
        Specification = 32,
        All = Phyto | Fertilizing | SupplyApproval | PAC | OAD | Specification,
        /// <summary>The fertilizing diagnoses (the category's other name).</summary>
        Ferti = Fertilizing,
        /// <summary>The phyto diagnoses of the decision tools (OAD).</summary>
        OADPhyto = OAD,
        FertilizingAgents = 64,
        FolderException = 128,
        FolderStock = 256,
        FolderWarning = 512,
        Supply = 1024,
        Unspecified = 2048
    }
}

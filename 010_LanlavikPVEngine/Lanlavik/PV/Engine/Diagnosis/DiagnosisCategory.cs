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
        // Names the supply, fertilizing and economic screens use; the next free bits.
        BalanceSheets = 64,
        NManureSpecifications = 128,
        QuickActionAccountingPanel = 256,
        WarningError = 512,
        FertilizingAgents = 4096,
        FolderException = 8192,
        FolderStock = 16384,
        FolderWarning = 32768,
        Supply = 1024,
        Unspecified = 2048,
        // The plot and islet screens' names: the PAC diagnoses, and the specification (phyto specification) diagnosis.
        Pac = PAC,
        PhytoSpecification = Specification,
        // The plot screen's families of the diagnoses it shows (the next free bits): the plant protection products (drugs),
        // pests, herbicides, the decision tools' errors, mineral and organic fertilizing, the regulatory, technical and rules
        // checks, the pest and structure diagnostics, the yield diagnosis.
        Drugs = 65536,
        Pest = 131072,
        Herbicide = 262144,
        XoadErrorDiagnosis = 524288,
        FertiMineral = 1048576,
        FertiOrganic = 2097152,
        Regulatory = 4194304,
        Technical = 8388608,
        Rules = 16777216,
        PestDiagnostic = 33554432,
        StructureDiagnostic = 67108864,
        YieldDiagnosis = 134217728,
        // The client's diagnosis manager's names: the phyto diagnoses, and the phyto and fertilizing ones together.
        PhytoSanitary = Phyto,
        Both = Phyto | Fertilizing
    }
}

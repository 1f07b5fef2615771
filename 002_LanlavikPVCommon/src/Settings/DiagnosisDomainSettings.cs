using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Diagnosis settings of a domain (PV.DiagnosisDomainSettings, the row without third): which checks the phyto,
    /// ferti and specification diagnoses run (short columns: 1 on, 0 off), the days a treatment may not fall on, and
    /// the external specification diagnosis service.
    /// </summary>
    public class DiagnosisDomainSettings : SettingsBase
    {
        public Guid Id { get; set; }

        public short IsSupplyAuthorizationCheck { get; set; }

        public short IsApprovalDoseCheck { get; set; }

        public short IsMixtureCheck { get; set; }

        public short IsApplicationMaxNumberCheck { get; set; }

        public short IsZNTCheck { get; set; }

        public short IsDARCheck { get; set; }

        public short IsReentryDelayCheck { get; set; }

        public short IsDiagnosisPhytoActive { get; set; }

        public short IsActionDiagnosisPhytoActive { get; set; }

        public short IsFertiDiagnosisActive { get; set; }

        public short IsActionFertiDiagnosisActive { get; set; }

        /// <summary>Column IsMaxActiveSubstanceCheck.</summary>
        public short IsActiveSubstanceCheck { get; set; }

        public short IsClosedFertiDiagnosisActive { get; set; }

        public bool IsSaturdayChecked { get; set; }

        public bool IsSundayChecked { get; set; }

        public bool IsPublicHolidaysChecked { get; set; }

        public bool IsEvePublicHolidaysChecked { get; set; }

        /// <summary>Column IsSpecificationDiagChecked.</summary>
        public bool IsSpecificationDiagnosticsChecked { get; set; }

        /// <summary>Column IsPPFSpecificationDiagChecked.</summary>
        public bool IsFertiSpecificationDiagnosticsChecked { get; set; }

        public bool IsSpecificationDiagInPlot { get; set; }

        /// <summary>The specification diagnosis is active for the domain.</summary>
        public bool IsDomainSpecificationDiagActiv { get; set; }

        public bool IsMinimalDose { get; set; }

        public bool IsDiagPhytoExclusionAllowed { get; set; }

        /// <summary>The external specification diagnosis service (null when none is set).</summary>
        public SpecificationDiagnosisSettings SpecificationDiagnosisSettings { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>A use (approval) of a phyto product: support, target, doses, unit and buffer zones.</summary>
    public class PhytoUse
    {
        public Guid Id { get; set; }

        public Guid PhytoId { get; set; }

        public PhytoUseSupportKinds PhytoUseSupportKind { get; set; }

        public Guid? PhytoUseSupportId { get; set; }

        public PhytoUseTargetKinds PhytoUseTargetKind { get; set; }

        public Guid? PhytoUseTargetId { get; set; }

        public Guid? TreatmentKindId { get; set; }

        public Guid? DenominatorUnitId { get; set; }

        public decimal? ApprovedDose { get; set; }

        public decimal? MinimalDose { get; set; }

        /// <summary>The aquatic buffer zone of the use; null when none.</summary>
        public Guid? ZNTAquaKindId { get; set; }

        public bool IsZNTResidentExempted { get; set; }

        /// <summary>Drift-reducing class of the use; 0 or null when none.</summary>
        public int? DVPKindId { get; set; }
    }
}

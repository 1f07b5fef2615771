using System;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>A use (approval) of a phyto product: support, target, doses, unit and buffer zones.</summary>
    public class PhytoUse
    {
        public Guid Id { get; set; }

        public Guid PhytoId { get; set; }

        public PhytoUseSupportKinds PhytoUseSupportKind { get; set; }

        public Guid PhytoUseSupportId { get; set; }

        public PhytoUseTargetKinds PhytoUseTargetKind { get; set; }

        public Guid PhytoUseTargetId { get; set; }

        public Guid? TreatmentKindId { get; set; }

        public Guid DenominatorUnitId { get; set; }

        public decimal? ApprovedDose { get; set; }

        public decimal? MinimalDose { get; set; }

        /// <summary>The aquatic buffer zone of the use; null when none.</summary>
        public Guid? ZNTAquaKindId { get; set; }

        public bool IsZNTResidentExempted { get; set; }

        /// <summary>Drift-reducing class of the use; 0 or null when none.</summary>
        public int? DVPKindId { get; set; }

        /// <summary>Greatest number of applications of the use; null when not limited.</summary>
        public int? ApplicationMaxNumber { get; set; }

        /// <summary>Date the use is withdrawn; null while it is allowed.</summary>
        public DateTime? WithdrawalDate { get; set; }

        /// <summary>The resident buffer zone of the use; null when none.</summary>
        public Guid? ZNTResidentKindId { get; set; }

        public string Cautions { get; set; }

        /// <summary>Days before harvest (DAR) the use must keep.</summary>
        public int? DAR { get; set; }

        /// <summary>Id of the use in the national referential; null for a use of the user.</summary>
        public Guid? NationalId { get; set; }

        public Guid NumeratorUnitId { get; set; }

        public string MinistryTargetCode { get; set; }

        public bool IsSplitPhyto { get; set; }

        public string EAMUNumber { get; set; }

        public bool? IsExceptionalAuthorization { get; set; }
    }
}

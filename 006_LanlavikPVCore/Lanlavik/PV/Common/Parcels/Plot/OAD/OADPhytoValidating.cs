using System;

namespace Lanlavik.PV.Common.Parcels.Plot.OAD
{
    /// <summary>
    /// Validation of a crop-protection advice tool for a farm and a harvest year: the tool's kind, the prescriber and
    /// technician who validated it (or the Mileos organism), the date, and the Meteus e-mail.
    /// </summary>
    public class OADPhytoValidating
    {
        public Guid Id { get; set; }

        public Guid? FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>An OADPhytoKind value.</summary>
        public int OADPhytoKindId { get; set; }

        public Guid? PrescriberId { get; set; }

        public Guid? TechnicianId { get; set; }

        public string MileosOrganismName { get; set; }

        /// <summary>Whether the tool is validated for the farm and year (stored as IsValidated).</summary>
        public bool IsOADValidated { get; set; }

        public DateTime? ValidationDate { get; set; }

        public string MeteusEmail { get; set; }
    }
}

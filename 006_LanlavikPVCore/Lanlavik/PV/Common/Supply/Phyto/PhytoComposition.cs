using System;

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>An active substance a phyto product holds.</summary>
    public class PhytoComposition
    {
        public Guid Id { get; set; }

        /// <summary>The phyto product the composition belongs to (PV.PhytoComposition.PhytoId); the import adds the
        /// compositions product by product.</summary>
        public Guid PhytoId { get; set; }

        public Guid ActiveSubstanceId { get; set; }

        /// <summary>Concentration of the substance, in the reference unit of the composition unit's denominator.</summary>
        public decimal Concentration { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Spreading settings of a plot: whether its prohibited areas are managed, overall and by effluent (0 = no).</summary>
    public class PlotSettings
    {
        public Guid PlotId { get; set; }

        public short IsSPEManaged { get; set; }

        public short IsSPEManureManaged { get; set; }

        public short IsSPELiquidManureManaged { get; set; }

        public short IsSPEOtherManaged { get; set; }

        /// <summary>The crop-protection advice tools configured; none means no tool.</summary>
        public List<OADPhytoKind> OADPhytoKinds { get; set; } = new List<OADPhytoKind>();

        public short IsZNTManaged { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A crop line of the OFAG crop synthesis: its main plot, code, name and surface, its categories (SAU, open tillage, arable, ecological focus, biodiversity) and sowing and harvest dates.</summary>
    public class OFAGCropSynthesisItem
    {
        public DateTime? CIPSowingDate { get; set; }

        public string Code { get; set; }

        public OFAGGroupings Grouping { get; set; }

        public DateTime? HarvestingDatePreviousYear { get; set; }

        public bool HasCIP { get; set; }

        public bool IsSAU { get; set; }

        public bool? IsSFE { get; set; }

        public bool IsSPB { get; set; }

        public bool IsSpecial { get; set; }

        public bool IsTA { get; set; }

        public bool IsTO { get; set; }

        public Guid MainPlotId { get; set; }

        public SowingKinds MainSowingKind { get; set; }

        public decimal MinSPESurface { get; set; }

        public string Name { get; set; }

        public OFAGGroupings PreviousGrouping { get; set; }

        public SowingKinds PreviousSowingKind { get; set; }

        public DateTime? SecondaryHarvestingDate { get; set; }

        public DateTime? SecondarySowingDate { get; set; }

        public DateTime? SowingDate { get; set; }

        public decimal Surface { get; set; }

        public decimal SurfaceCH { get; set; }

        public int? Threshold { get; set; }

        public int? UseCategory { get; set; }
    }
}

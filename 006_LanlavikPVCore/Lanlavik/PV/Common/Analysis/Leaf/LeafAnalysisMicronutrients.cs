using System;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>Trace elements a leaf analysis measures, each with its unit (null when not measured).</summary>
    public class LeafAnalysisMicronutrients
    {
        public decimal? Boron { get; set; }

        public Guid BoronUnitId { get; set; }

        public decimal? Copper { get; set; }

        public Guid CopperUnitId { get; set; }

        public decimal? Iron { get; set; }

        public Guid IronUnitId { get; set; }

        public decimal? Manganese { get; set; }

        public Guid ManganeseUnitId { get; set; }

        public decimal? Zinc { get; set; }

        public Guid ZincUnitId { get; set; }

        internal LeafAnalysisMicronutrients Copy() => (LeafAnalysisMicronutrients)MemberwiseClone();
    }
}

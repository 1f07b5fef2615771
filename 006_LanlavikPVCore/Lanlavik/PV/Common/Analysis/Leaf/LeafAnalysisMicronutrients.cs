using System;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>Trace elements a leaf analysis measures, each with its unit (null when not measured).</summary>
    public class LeafAnalysisMicronutrients
    {
        public decimal? Boron { get; set; }

        public Guid BoronUnitId { get; set; }

        /// <summary>Content class of the boron value; null when not classed.</summary>
        public int? BoronElementClassId { get; set; }

        public decimal? Copper { get; set; }

        public Guid CopperUnitId { get; set; }

        /// <summary>Content class of the copper value; null when not classed.</summary>
        public int? CopperElementClassId { get; set; }

        public decimal? Iron { get; set; }

        public Guid IronUnitId { get; set; }

        /// <summary>Content class of the iron value; null when not classed.</summary>
        public int? IronElementClassId { get; set; }

        public decimal? Manganese { get; set; }

        public Guid ManganeseUnitId { get; set; }

        /// <summary>Content class of the manganese value; null when not classed.</summary>
        public int? ManganeseElementClassId { get; set; }

        public decimal? Zinc { get; set; }

        public Guid ZincUnitId { get; set; }

        /// <summary>Content class of the zinc value; null when not classed.</summary>
        public int? ZincElementClassId { get; set; }

        internal LeafAnalysisMicronutrients Copy() => (LeafAnalysisMicronutrients)MemberwiseClone();
    }
}

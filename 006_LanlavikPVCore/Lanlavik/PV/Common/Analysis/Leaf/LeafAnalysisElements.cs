using System;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>Major elements a leaf analysis measures, each with the unit it is given in (null when not measured).</summary>
    public class LeafAnalysisElements
    {
        public decimal? TotalNitrogen { get; set; }

        public Guid TotalNitrogenUnitId { get; set; }

        /// <summary>Content class of the totalnitrogen value; null when not classed.</summary>
        public int? TotalNitrogenElementClassId { get; set; }

        public decimal? Phosphorus { get; set; }

        public Guid PhosphorusUnitId { get; set; }

        /// <summary>Content class of the phosphorus value; null when not classed.</summary>
        public int? PhosphorusElementClassId { get; set; }

        public decimal? Potassium { get; set; }

        public Guid PotassiumUnitId { get; set; }

        /// <summary>Content class of the potassium value; null when not classed.</summary>
        public int? PotassiumElementClassId { get; set; }

        public decimal? Calcium { get; set; }

        public Guid CalciumUnitId { get; set; }

        /// <summary>Content class of the calcium value; null when not classed.</summary>
        public int? CalciumElementClassId { get; set; }

        public decimal? Magnesium { get; set; }

        public Guid MagnesiumUnitId { get; set; }

        /// <summary>Content class of the magnesium value; null when not classed.</summary>
        public int? MagnesiumElementClassId { get; set; }

        public decimal? Sulfur { get; set; }

        public Guid SulfurUnitId { get; set; }

        /// <summary>Content class of the sulfur value; null when not classed.</summary>
        public int? SulfurElementClassId { get; set; }

        internal LeafAnalysisElements Copy() => (LeafAnalysisElements)MemberwiseClone();
    }
}

using System;

namespace Lanlavik.PV.Common.Analysis.Leaf
{
    /// <summary>Major elements a leaf analysis measures, each with the unit it is given in (null when not measured).</summary>
    public class LeafAnalysisElements
    {
        public decimal? TotalNitrogen { get; set; }

        public Guid TotalNitrogenUnitId { get; set; }

        public decimal? Phosphorus { get; set; }

        public Guid PhosphorusUnitId { get; set; }

        public decimal? Potassium { get; set; }

        public Guid PotassiumUnitId { get; set; }

        public decimal? Calcium { get; set; }

        public Guid CalciumUnitId { get; set; }

        public decimal? Magnesium { get; set; }

        public Guid MagnesiumUnitId { get; set; }

        public decimal? Sulfur { get; set; }

        public Guid SulfurUnitId { get; set; }

        internal LeafAnalysisElements Copy() => (LeafAnalysisElements)MemberwiseClone();
    }
}

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>A line of a map legend: an aspect, its label, how many objects are drawn with it and their total measure.</summary>
    public class MapLegendLine
    {
        public Aspect Aspect { get; set; }

        public string Label { get; set; }

        public int? Count { get; set; }

        public decimal? Measure { get; set; }

        public ObjectBusinessKindGeometryType? AspectGeometryType { get; set; }

        public AspectDisplayKind AspectDisplayKind { get; set; }

        /// <summary>Share of the line's measure in its block's total (0 to 1); null when no line of the block has a measure.</summary>
        public float? Ratio { get; set; }
    }
}

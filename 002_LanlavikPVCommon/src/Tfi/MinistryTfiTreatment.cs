namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>The TFI the ministry service computed for a treatment.</summary>
    public class MinistryTfiTreatment
    {
        public decimal? Tfi { get; set; }

        public decimal? ReferenceDose { get; set; }

        public MinistryReference Segment { get; set; }

        public MinistryReference UnitDoseReference { get; set; }

        public MinistryReference Warning { get; set; }
    }
}

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Element contents of a fertilizer data set.</summary>
    public class FertilizerDataSetDescription
    {
        public decimal? N { get; set; }

        public decimal? P2O5 { get; set; }

        public decimal? K2O { get; set; }

        public decimal? CaO { get; set; }

        public decimal? MgO { get; set; }

        public decimal? SO3 { get; set; }

        public bool? LivestockOrigin { get; set; }
    }
}

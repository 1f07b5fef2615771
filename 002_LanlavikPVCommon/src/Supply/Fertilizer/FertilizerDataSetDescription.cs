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

        public decimal? NH4 { get; set; }

        public decimal? Na2O { get; set; }

        public decimal? B { get; set; }

        public decimal? Cu { get; set; }

        public decimal? Zn { get; set; }

        public decimal? Mn { get; set; }

        public decimal? Fe { get; set; }

        public decimal? Mo { get; set; }

        public decimal? Co { get; set; }

        public decimal? OrganicMatter { get; set; }

        public decimal? DryMatter { get; set; }

        public decimal? C_N { get; set; }
    }
}

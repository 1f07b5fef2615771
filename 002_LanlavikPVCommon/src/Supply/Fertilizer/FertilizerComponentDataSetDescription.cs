namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>
    /// Component contents of a fertilizer (N, NH4, P2O5, K2O, MgO, CaO, SO3, trace elements, dry and organic matter,
    /// C/N) and the share of livestock origin, in percent; none for a kind that has no such share.
    /// </summary>
    public class FertilizerComponentDataSetDescription
    {
        public decimal B { get; set; }

        public decimal C_N { get; set; }

        public decimal CaO { get; set; }

        public decimal Co { get; set; }

        public decimal Cu { get; set; }

        public decimal DryMatter { get; set; }

        public decimal Fe { get; set; }

        public decimal K2O { get; set; }

        public decimal MgO { get; set; }

        public decimal Mn { get; set; }

        public decimal Mo { get; set; }

        public decimal N { get; set; }

        public decimal Na2O { get; set; }

        public decimal NH4 { get; set; }

        public decimal OrganicMatter { get; set; }

        public decimal P2O5 { get; set; }

        public decimal SO3 { get; set; }

        public decimal Zn { get; set; }

        public decimal? LivestockOrigin { get; set; }

        /// <summary>The fertilizer of the set is standardized or approved (the lookups read it with the set).</summary>
        public bool IsStandardizedOrApproved { get; set; }
    }
}

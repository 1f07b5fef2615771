namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>The values of one treatment the signed TFI query is built from (MinistryWebQueryBuilder).</summary>
    public class MinistryWebTfiParam
    {
        public int YearId { get; set; }

        public string CropCode { get; set; }

        public bool IsForSeedTreatment { get; set; }

        public int SupplyKindId { get; set; }

        public string SupplyCode { get; set; }

        public string TargetCode { get; set; }

        public decimal? Dose { get; set; }

        public decimal? DrenchVolume { get; set; }

        public decimal? CorrectionFactor { get; set; }

        /// <summary>WEIGHT, VOLUME or UNIT.</summary>
        public string PhytoUnitKindCode { get; set; }

        /// <summary>The name of the product treated with.</summary>
        public string ProductLabel { get; set; }
    }
}

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>What becomes of a crop's residues (a CropResidues data value), with the N, P and K its main product and residues export.</summary>
    public class Residues
    {
        public int CropResidueId { get; set; }

        public decimal? ResiduesValue { get; set; }

        public decimal? MainProductNExportValue { get; set; }

        public decimal? MainProductPExportValue { get; set; }

        public decimal? MainProductKExportValue { get; set; }

        public decimal? ResiduesNExportValue { get; set; }

        public decimal? ResiduesPExportValue { get; set; }

        public decimal? ResiduesKExportValue { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>N, P and K a meadow exports for one destination (a CropDestination value).</summary>
    public class MeadowExport
    {
        public int CropDestinationId { get; set; }

        public decimal? MeadowExportNValue { get; set; }

        public decimal? MeadowExportPValue { get; set; }

        public decimal? MeadowExportKValue { get; set; }

        public string Name { get; set; }
    }
}

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A fertilizer as the mobile synchronisation JSON carries it.</summary>
    public class JsonFertilizer
    {
        public string CaContent { get; set; }

        public string KContent { get; set; }

        public string MgContent { get; set; }

        public string NContent { get; set; }

        public string PContent { get; set; }

        public string SContent { get; set; }

        public string SupplyId { get; set; }
    }
}

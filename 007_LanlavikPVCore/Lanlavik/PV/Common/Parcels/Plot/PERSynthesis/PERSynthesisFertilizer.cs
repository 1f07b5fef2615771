namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A mineral fertilizer the farm applied in valid actions: its N and P2O5 contents, unit conversion and total quantity.</summary>
    public class PERSynthesisFertilizer
    {
        public decimal N { get; set; }

        public decimal P { get; set; }

        public decimal Conversion { get; set; }

        public decimal TotalQty { get; set; }
    }
}

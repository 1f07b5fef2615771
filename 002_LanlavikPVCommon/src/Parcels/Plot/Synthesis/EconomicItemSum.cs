namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>The sum of one economic item kind over the crops, as a chart slice.</summary>
    public class EconomicItemSum
    {
        public decimal Sum { get; set; }

        public string EconomicItemName { get; set; }

        public string Color { get; set; }
    }
}

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// A feed crop other than corn in the grassland yield calculator of an advice: its surface (hectares) and average
    /// yield, which make its share of the herd's feed.
    /// </summary>
    public class OtherFeed
    {
        public string CropName { get; set; }

        public decimal Surface { get; set; }

        public decimal AverageYield { get; set; }
    }
}

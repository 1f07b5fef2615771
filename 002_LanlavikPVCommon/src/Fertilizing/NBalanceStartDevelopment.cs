namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A development of the crop at the opening of the nitrogen balance (PV_System.OpeningBalanceDevelopment).</summary>
    public class NBalanceStartDevelopment
    {
        public int Id { get; set; }

        public string ImageResourceId { get; set; }

        public int Development { get; set; }
    }
}

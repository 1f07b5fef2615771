namespace Lanlavik.PV.Common.Supply.OtherSupply
{
    /// <summary>An other supply (neither seed, fertilizer nor phyto).</summary>
    public class OtherSupply : Supply
    {
        public OtherSupplyDescription OtherSupplyDescription { get; set; } = new OtherSupplyDescription();
    }
}

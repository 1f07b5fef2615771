namespace Lanlavik.PV.Common.Supply
{
    /// <summary>The hazards of a phyto product.</summary>
    public class ToxicityDescription
    {
        public Toxicities Toxicities { get; set; }
    }
}

namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>A phyto (crop protection) product: its hazards, uses and composition.</summary>
    public class Phyto : Supply
    {
        public ToxicityDescription ToxicityDescription { get; set; }

        public PhytoUseCollection PhytoUses { get; set; } = new PhytoUseCollection();

        public PhytoCompositionCollection PhytoCompositions { get; set; }
    }
}

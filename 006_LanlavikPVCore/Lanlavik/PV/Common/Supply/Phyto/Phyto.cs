namespace Lanlavik.PV.Common.Supply.Phyto
{
    /// <summary>A phyto (crop protection) product: its hazards, uses and composition.</summary>
    public class Phyto : Supply
    {
        /// <summary>The phyto's own description: re-entry delays, last date of use, treatments it may be used for.</summary>
        public PhytoDescription PhytoDescription { get; set; } = new PhytoDescription();

        public PhytoUseCollection PhytoUses { get; set; } = new PhytoUseCollection();

        public PhytoCompositionCollection PhytoCompositions { get; set; }
    }
}

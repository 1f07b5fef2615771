namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Contents of a fertilizer the Spanish field notebook (cuaderno) asks for: nitrogen forms, soluble P2O5, total organic carbon.</summary>
    public class CuadernoContentSetDescription
    {
        public decimal OrganicN { get; set; }

        public decimal NitricN { get; set; }

        public decimal UreaN { get; set; }

        public decimal SolubleP2O5 { get; set; }

        public decimal COT { get; set; }

        /// <summary>The heavy metals the notebook asks for: cadmium, chromium, mercury, nickel, lead.</summary>
        public decimal Cd { get; set; }

        public decimal Cr { get; set; }

        public decimal Hg { get; set; }

        public decimal Ni { get; set; }

        public decimal Pb { get; set; }
    }
}

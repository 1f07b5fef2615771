namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A biogas plant input the farm declared for the harvest year.</summary>
    public class PERSynthesisMethanation
    {
        public decimal Quantity { get; set; }

        public decimal N { get; set; }

        public decimal P { get; set; }

        public PERMethanationKind Kind { get; set; }
    }
}

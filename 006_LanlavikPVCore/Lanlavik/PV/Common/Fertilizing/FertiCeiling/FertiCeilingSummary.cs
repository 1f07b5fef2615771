namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>A ceiling of fertilization that applies to a plot, with the doses brought to the plot to check against it.</summary>
    public class FertiCeilingSummary
    {
        public FertiCeiling FertiCeiling { get; set; }

        public IntakeDoseCollection TotalIntakeDoses { get; set; }
    }
}

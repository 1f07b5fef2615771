namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen harvests.
    /// </summary>
    public class HarvestSelectionPrintingParameters : DetailPrintingParameters
    {
        /// <summary>The printing of the harvests asked for.</summary>
        public HarvestPrintings HarvestPrinting { get; set; }
    }
}

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen farms.
    /// </summary>
    public class FarmSelectionPrintingParameters : DetailPrintingParameters
    {
        /// <summary>The printing of the farms asked for.</summary>
        public FarmPrintings FarmPrinting { get; set; }
    }
}

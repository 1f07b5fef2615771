namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen farm labors.
    /// </summary>
    public class FarmLaborSelectionPrintingParameters : DetailPrintingParameters
    {
        /// <summary>The printing of the farm labors asked for.</summary>
        public FarmLaborPrintings FarmLaborPrinting { get; set; }
    }
}

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen spreading units.
    /// </summary>
    public class SpreadingUnitSelectionPrintingParameters : DetailPrintingParameters
    {
        /// <summary>The printing of the spreading units asked for.</summary>
        public SpreadingUnitPrintings SpreadingUnitPrinting { get; set; }
    }
}

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen plots.
    /// </summary>
    public class PlotSelectionPrintingParameters : DetailPrintingParameters
    {
        /// <summary>The printing of the plots asked for.</summary>
        public PlotPrintings PlotPrinting { get; set; }
    }
}

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen supplies.
    /// </summary>
    public class SupplySelectionPrintingParameters : DetailPrintingParameters
    {
    }
}

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen cadastral plots.
    /// </summary>
    public class CadastralPlotSelectionPrintingParameters : DetailPrintingParameters
    {
    }
}

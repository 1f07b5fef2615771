namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the CadastralPlot iteration, set by the reporting request before the print.
    /// </summary>
    public class CadastralPlotIterationParameters : IterationParametersBase
    {
    }
}

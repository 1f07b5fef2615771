namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the PlotActionSupply iteration, set by the reporting request before the print.
    /// </summary>
    public class PlotActionSupplyIterationParameters : IterationParametersBase
    {
    }
}

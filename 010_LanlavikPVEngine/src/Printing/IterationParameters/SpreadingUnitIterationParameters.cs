namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the SpreadingUnit iteration, set by the reporting request before the print.
    /// </summary>
    public class SpreadingUnitIterationParameters : IterationParametersBase
    {
    }
}

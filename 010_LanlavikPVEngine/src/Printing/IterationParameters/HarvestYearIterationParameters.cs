namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the HarvestYear iteration, set by the reporting request before the print.
    /// </summary>
    public class HarvestYearIterationParameters : IterationParametersBase
    {
    }
}

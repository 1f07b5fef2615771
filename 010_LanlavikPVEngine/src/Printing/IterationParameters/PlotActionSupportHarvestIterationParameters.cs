namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the PlotActionSupportHarvest iteration, set by the reporting request before the print.
    /// </summary>
    public class PlotActionSupportHarvestIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// 1 when the actions of undersown crops are printed too.
        /// </summary>
        public short IsUndersownActionIncluded { get; set; }
    }
}

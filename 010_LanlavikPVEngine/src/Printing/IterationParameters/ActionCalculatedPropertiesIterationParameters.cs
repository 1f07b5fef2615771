namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the ActionCalculatedProperties iteration, set by the reporting request before the print.
    /// </summary>
    public class ActionCalculatedPropertiesIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// Kind of amount printed.
        /// </summary>
        public int? AmountKindId { get; set; }
    }
}

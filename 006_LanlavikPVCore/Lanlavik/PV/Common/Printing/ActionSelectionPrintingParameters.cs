namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen actions.
    /// </summary>
    public class ActionSelectionPrintingParameters : DetailPrintingParameters
    {
        /// <summary>The printing of the actions asked for.</summary>
        public ActionPrintings ActionPrinting { get; set; }
    }
}

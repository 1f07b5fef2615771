namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Settings of the printed documents.</summary>
    public class PrintingSettings
    {
        /// <summary>Whether the printing date is shown on the documents.</summary>
        public bool IsPrintingDateDisplayed { get; set; }
    }
}

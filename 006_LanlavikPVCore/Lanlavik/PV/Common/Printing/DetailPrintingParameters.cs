namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the entities a print screen is opened on, one class a kind of entity.
    /// </summary>
    public class DetailPrintingParameters
    {
        /// <summary>Whether the printing is a preview asked again after the filter was changed.</summary>
        public bool ChangeFilterPreviewExecuting { get; set; }
    }
}

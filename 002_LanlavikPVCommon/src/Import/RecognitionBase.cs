namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// A label read from an import file and the product item it is associated with (the BusinessId of each
    /// kind). A row with neither side filled is a label left unmapped.
    /// </summary>
    public abstract class RecognitionBase
    {
        /// <summary>The label as it stands in the imported file.</summary>
        public string AssociationLabel { get; set; }
    }
}

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>Whether a document is shown (PV.DocumentVisibility, by the id of the document's task: the sync checks it as a
    /// document id).</summary>
    public class DocumentVisibility
    {
        [Lanlavik.Data.Key]
        public System.Guid DocumentTaskPVId { get; set; }

        public int IsVisible { get; set; }
    }
}

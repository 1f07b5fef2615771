namespace Lanlavik.PV.Core.Printing
{
    /// <summary>Whether a document is shown to a user (PV.DocumentVisibility, by the document's task id).</summary>
    public class DocumentVisibility
    {
        public int DocumentTaskPVId { get; set; }

        public int IsVisible { get; set; }
    }
}

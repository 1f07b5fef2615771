using System;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Whether a document category is shown to a user, and in what order (PV.DocumentCategoryVisibility).</summary>
    public class DocumentCategoryVisibility
    {
        public Guid DocumentCategoryId { get; set; }

        public int DocumentCategoryOrder { get; set; }

        public short IsVisible { get; set; }
    }
}

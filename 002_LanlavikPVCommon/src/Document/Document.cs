using System;

namespace Lanlavik.PV.Common.Document
{
    /// <summary>A document stored on the document platform (recorded in PV.PlateformDocument).</summary>
    public class Document
    {
        public Guid Id { get; set; }

        public string PlateformId { get; set; }

        public string Name { get; set; }

        public DateTime UtcDate { get; set; }

        public long Size { get; set; }

        public DateTime LastModificationUtcDate { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>A printable document as the lists show it: its name, kind, code, visibility and computed right.</summary>
    public class LookupDocument
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int DocumentKindId { get; set; }

        /// <summary>Code of the document (the data value of a DocumentCodes member).</summary>
        public string Code { get; set; }

        /// <summary>1 when the document has several reports, else 0.</summary>
        public int IsMultiForm { get; set; }

        public short IsVisible { get; set; }

        public int? ComputedRightId { get; set; }
    }
}

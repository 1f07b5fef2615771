using System;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>A printable document as the lookups list it: its code, name, kind, the right it needs, whether it is visible and prints several forms.</summary>
    public class LookupDocument
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int DocumentKindId { get; set; }

        public int? ComputedRightId { get; set; }

        public short IsVisible { get; set; }

        public short IsMultiForm { get; set; }
    }
}

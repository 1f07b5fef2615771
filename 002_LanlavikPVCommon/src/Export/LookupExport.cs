using System;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>An export as a lookup list shows it (PV.IE of kind 2).</summary>
    public class LookupExport
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int? ComputedRightId { get; set; }
    }
}

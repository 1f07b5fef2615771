using System;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>Base of the entities a lookup list shows: an id and a label.</summary>
    public class LookupEntity
    {
        public Guid Id { get; set; }

        public string Label { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A key the items of a concept are recognised by in an import (PV.IEConceptKey), as a lookup list shows it.</summary>
    public class LookupConceptKey
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int ConceptId { get; set; }
    }
}

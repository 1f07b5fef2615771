using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the variables of a concept an import can fill: the concept, its key and the import (empty: none).</summary>
    public class LookupIEVariableFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public int ConceptId { get; set; }

        public Guid ConceptKeyId { get; set; }

        public Guid IEId { get; set; }
    }
}

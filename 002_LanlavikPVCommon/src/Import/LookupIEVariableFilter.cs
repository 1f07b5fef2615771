using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the variables of a concept an import can fill: the concept, its key and the import (empty: none).</summary>
    public class LookupIEVariableFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public int ConceptId { get; set; }

        public Guid ConceptKeyId { get; set; }

        public Guid IEId { get; set; }

        /// <summary>The keys of the variables already used by the import concept, left out of the list.</summary>
        public System.Collections.Generic.List<Lanlavik.Data.EntityKey> UsedVariableIds { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the concept keys: the ids asked for, else those of a concept (0: all).</summary>
    public class LookupConceptKeyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public int ConceptId { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>Filter of the exports: one by its id, or those selected for a concept; the user's computed rights applied or not.</summary>
    public class LookupExportFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public Concept ConceptId { get; set; }

        public bool ApplyRights { get; set; }
    }
}

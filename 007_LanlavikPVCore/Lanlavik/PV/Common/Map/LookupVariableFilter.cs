/*
 * Guid-keyed lookup filter that adds an optional concept id and a list of variable ids.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    public class LookupVariableFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public int? ConceptId { get; set; }

        public List<Guid> VariableIds { get; set; }
    }
}

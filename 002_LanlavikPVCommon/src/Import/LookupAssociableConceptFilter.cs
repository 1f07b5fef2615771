using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the associable concepts: at Application level the concepts asked for, else those of one import.</summary>
    public class LookupAssociableConceptFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public Guid ImportId { get; set; }

        /// <summary>The concepts shown among those loaded (null: all of them; empty: none).</summary>
        public System.Collections.Generic.HashSet<int> IdsToDisplay { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    public class LookupFodderKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public List<Guid> AffectedFodderKindIds { get; set; }
    

        public HashSet<Guid> IdsToLoad { get; set; }

        public HashSet<Guid> SelectedKeys { get; set; }

        /// <summary>The kind of the fodder being edited: kept in the list even where already used.</summary>
        public Guid CurrentFodderKindId { get; set; }
    }
}

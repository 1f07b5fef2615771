using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class LookupFertiCeilingFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
    

        public HashSet<Guid> IdsToLoad { get; set; }

        /// <summary>The ceilings already used elsewhere: left out of the list; null or empty keeps every one.</summary>
        public List<Guid> AffectedIds { get; set; }
    }
}

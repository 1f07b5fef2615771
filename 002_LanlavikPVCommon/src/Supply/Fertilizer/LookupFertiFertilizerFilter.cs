using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Filter of the fertilizing referential's fertilizers: referential and/or user data, by ids or a text.</summary>
    public class LookupFertiFertilizerFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public DataKinds DataKinds { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }

    }
}

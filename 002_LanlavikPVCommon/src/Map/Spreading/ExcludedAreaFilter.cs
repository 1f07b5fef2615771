using System;
using System.Collections.Generic;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Filter of the excluded areas.</summary>
    public class ExcludedAreaFilter : FilterBase
    {
        public List<Guid> SpeKindIds { get; set; }

        public HashSet<Guid> PlotIds { get; set; }

        /// <summary>The zone kinds the filter screen offers, ticked or not (SpeKindIds holds the ticked ones).</summary>
        public List<SpeKindFilter> SpeKinds { get; set; }
    }
}

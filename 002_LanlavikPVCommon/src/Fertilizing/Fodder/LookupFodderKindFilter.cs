using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    public class LookupFodderKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public LoadingLevel LoadingLevel { get; set; }

        public List<Guid> AffectedFodderKindIds { get; set; }
    }
}

using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Filter of the spreading unit lookup: the farms.</summary>
    public class LookupSpreadingUnitFilter : LookupFilterBase<Guid>
    {
        public List<Guid> FarmIds { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The excluded areas of one spreading unit, the unit the devices synchronise them by.</summary>
    public class SpreadingUnitExcludedAreasSync
    {
        public Guid SpreadingUnitId { get; set; }

        public List<ExcludedSPAreaSync> Areas { get; set; } = new List<ExcludedSPAreaSync>();
    }
}

/*
 * Guid-keyed lookup filter that adds farm group ids and a non-nullable harvest year Guid.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    public class LookupFarmLaborTeamFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public List<Guid> FarmGroupIds { get; set; }

        public Guid HarvestYearId { get; set; }
    }
}

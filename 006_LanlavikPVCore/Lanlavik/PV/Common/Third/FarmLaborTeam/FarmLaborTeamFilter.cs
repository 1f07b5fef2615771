/*
 * Narrows a team load to one Id, a set of farm groups, or both together. A null property adds no
 * condition.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    /// <summary>Filter of the farm labor teams.</summary>
    public class FarmLaborTeamFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public Guid? Id { get; set; }

        public ICollection<Guid> FarmGroupIds { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace Lanlavik.PV.BasicConcept.FarmLaborTeam
{
    /// <summary>The thirds (farm labors) of a team for one harvest year: one PV.FarmLaborTeamComposition row each.</summary>
    public class FarmLaborTeamComposition
    {
        public Guid HarvestYearId { get; set; }

        public List<Guid> ThirdIds { get; set; } = new List<Guid>();
    }
}

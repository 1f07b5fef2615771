/*
 * Pairs one harvest year with the ids of the farm labors assigned to the team for that year.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam
{
    public class ApiFarmLaborTeamComposition
    {
        public Guid HarvestYearId { get; set; }

        public List<Guid> FarmLaborIds { get; set; }
    }
}

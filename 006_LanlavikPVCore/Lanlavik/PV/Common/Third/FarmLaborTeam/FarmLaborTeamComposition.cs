using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    /// <summary>The farm labors of a team for one harvest year.</summary>
    public class FarmLaborTeamComposition
    {
        public Guid HarvestYearId { get; set; }

        public List<FarmLaborTeamFarmLabor> FarmLabors { get; set; }
    }
}

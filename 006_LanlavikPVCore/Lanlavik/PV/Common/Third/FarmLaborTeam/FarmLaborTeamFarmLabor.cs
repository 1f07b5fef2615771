using System;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    /// <summary>A farm labor member of a team for a harvest year.</summary>
    public class FarmLaborTeamFarmLabor
    {
        public Guid FarmLaborId { get; set; }
    }
}

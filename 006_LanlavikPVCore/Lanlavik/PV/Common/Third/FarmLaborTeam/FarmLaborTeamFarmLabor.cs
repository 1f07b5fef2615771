using System;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    /// <summary>A farm labor member of a team for a harvest year.</summary>
    public class FarmLaborTeamFarmLabor
    {
        public Guid FarmLaborId { get; set; }

        /// <summary>Id of the farm labor (its FarmLaborId).</summary>
        public Guid Id { get => FarmLaborId; set => FarmLaborId = value; }
    }
}

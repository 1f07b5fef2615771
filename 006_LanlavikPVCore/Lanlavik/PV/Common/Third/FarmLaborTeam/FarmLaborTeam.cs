using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    /// <summary>A team of farm labors of a farm group, with its members for each harvest year.</summary>
    public class FarmLaborTeam
    {
        public Guid Id { get; set; }

        public Guid FarmGroupId { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public bool IsVisible { get; set; }

        /// <summary>The members of the team, one composition per harvest year (none for a new team, as a deleted one is sent).</summary>
        public List<FarmLaborTeamComposition> Compositions { get; set; } = new List<FarmLaborTeamComposition>();

        /// <summary>A copy of the team (its compositions shared).</summary>
        public FarmLaborTeam Clone() => (FarmLaborTeam)MemberwiseClone();
    }
}

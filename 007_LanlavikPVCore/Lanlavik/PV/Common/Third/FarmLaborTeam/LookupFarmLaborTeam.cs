using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLaborTeam
{
    /// <summary>A farm labor team as the lookups list it, with the compositions of the harvest year asked (all without one).</summary>
    public class LookupFarmLaborTeam
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsVisible { get; set; }

        public Guid FarmGroupId { get; set; }

        public List<FarmLaborTeamComposition> Compositions { get; set; } = new List<FarmLaborTeamComposition>();
    }
}

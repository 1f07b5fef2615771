using System;
using System.Collections.Generic;

namespace Lanlavik.PV.BasicConcept.FarmLaborTeam
{
    /// <summary>A farm labor team as PV.FarmLaborTeam stores it, with its compositions (PV.FarmLaborTeamComposition).</summary>
    public class FarmLaborTeam
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public bool IsVisible { get; set; }

        public Guid FarmGroupId { get; set; }

        public List<FarmLaborTeamComposition> Compositions { get; set; } = new List<FarmLaborTeamComposition>();
    }
}

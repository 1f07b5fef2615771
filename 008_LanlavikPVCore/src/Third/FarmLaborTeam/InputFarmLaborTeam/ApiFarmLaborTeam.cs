/*
 * Carries one labor team in the flat form used for JSON: its identity, display fields, owning farm
 * group and per-harvest-year compositions of labor ids.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam
{
    public class ApiFarmLaborTeam
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public bool IsVisible { get; set; }
        public Guid FarmGroupId { get; set; }
        public List<ApiFarmLaborTeamComposition> HarvestYearCompositions { get; set; }
    }
}

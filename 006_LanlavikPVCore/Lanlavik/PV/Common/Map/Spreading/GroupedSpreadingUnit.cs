using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The values given to several spreading units at once; a null value leaves the units' own.</summary>
    public class GroupedSpreadingUnit
    {
        public string Name { get; set; }

        public string Comment { get; set; }

        public SpreadingAbilities? Ability { get; set; }

        public bool? GrassingGap { get; set; }

        public int? CulturalPracticeId { get; set; }

        public Guid? LandLenderId { get; set; }

        public string CityId { get; set; }

        public string CadastralReferences { get; set; }

        public string IsletReference { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A spreading unit of a farm's spreading plan: its surfaces and ability to receive effluents.</summary>
    public class SpreadingUnit
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public SpreadingAbilities Ability { get; set; }

        public bool GrassingGap { get; set; }

        /// <summary>Surface of the unit.</summary>
        public decimal Surface { get; set; }

        /// <summary>Surface of the unit counted in the spreading plan.</summary>
        public decimal PlanSurface { get; set; }

        public List<SPESpreadingSurface> SPESpreadingSurfaces { get; set; }

        public Guid MapObjectId { get; set; }

        /// <summary>Whether the unit's map object may be edited on the map (null: not told), as its view shows it.</summary>
        public bool? MapEditer { get; set; }

        /// <summary>Third lending the land of the unit; null when none.</summary>
        public Guid? LandLenderId { get; set; }

        /// <summary>Code of the city (INSEE) the unit lies in.</summary>
        public string CityId { get; set; }

        public string IsletReference { get; set; }

        public string CadastralReferences { get; set; }

        public int? CulturalPracticeId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public List<Lanlavik.PV.Common.Characteristic.DataCharacteristic> DataCharacteristics { get; set; }
    }
}

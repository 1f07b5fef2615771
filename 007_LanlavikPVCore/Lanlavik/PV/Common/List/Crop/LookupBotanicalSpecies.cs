using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupBotanicalSpecies
    {
        public int Id { get; set; }

        public Guid ImageId { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string EDIBotanicalSpeciesCode { get; set; }

        public BotanicalSpeciesCuadernoInfo CuadernoInfo { get; set; }

        /// <summary>The unit of the species: the domain's preferred one, else the referential one (always set).</summary>
        public Guid UnitId { get; set; }
    }
}

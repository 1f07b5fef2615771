/*
 * A lookup variety row with an int Id, an int Zone, a botanical species code string and a Name.
 * Its nullable VarietyId stays null until a link to a variety is set.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupFarmstarVariety
    {
        public int Id { get; set; }

        public int Zone { get; set; }

        public string EDIBotanicalSpecies { get; set; }

        public string Name { get; set; }

        public Guid? VarietyId { get; set; }
    }
}

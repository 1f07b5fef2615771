using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class LookupRegionalOfficeKind
    {
        public Guid EconomicItemId { get; set; }

        public string Name { get; set; }

        public int Id { get; set; }

        public int Zone { get; set; }

        public string EDIBotanicalSpecies { get; set; }

        public Guid? VarietyId { get; set; }
    }
}

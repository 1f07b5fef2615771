using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupVarietyOutletFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public object OtherCreditCostCategoryKind { get; set; }

        public Guid FarmstarVarietyId { get; set; }

        public Guid BotanicalSpeciesId { get; set; }
    }
}

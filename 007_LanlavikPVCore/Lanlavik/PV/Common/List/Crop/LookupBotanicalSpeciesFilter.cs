using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupBotanicalSpeciesFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public bool IsOnlySeedUsed { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public bool IsOnlyBotanicalSpeciesUsed { get; set; }

        /// <summary>The botanical species already chosen (left out of the choices offered).</summary>
        public HashSet<int> AffectedBotaSpeIds { get; set; }
    }
}

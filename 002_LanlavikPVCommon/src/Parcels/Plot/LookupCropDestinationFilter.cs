using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the crop destination lookup: the botanical species (0: any).</summary>
    public class LookupCropDestinationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public int BotanicalSpeciesId { get; set; }
    }
}

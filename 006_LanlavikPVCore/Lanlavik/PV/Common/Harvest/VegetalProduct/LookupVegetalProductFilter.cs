using System.Collections.Generic;

namespace Lanlavik.PV.Common.Harvest.VegetalProduct
{
    /// <summary>Filter of the vegetal products a lookup list offers: those of a botanical species, else those of the ids given.</summary>
    public class LookupVegetalProductFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        /// <summary>The botanical species whose products are asked for; when given, the ids are not read.</summary>
        public int? BotanicalSpeciesId { get; set; }

        /// <summary>Ids of the products asked for; empty for none.</summary>
        public HashSet<short> IdsToLoad { get; set; } = new HashSet<short>();
    }
}

using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A crop destination, with the botanical species it applies to and the function right that shows it.</summary>
    public class LookupCropDestination
    {
        public int Id { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        public int? FunctionalRightId { get; set; }

        public string Name { get; set; }
    }
}

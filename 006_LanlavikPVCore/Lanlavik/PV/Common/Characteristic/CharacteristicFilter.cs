using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>Filter of the characteristics: of a concept, of botanical species, only those of species in use, only the visible ones.</summary>
    public class CharacteristicFilter : FilterBase
    {
        /// <summary>None for every concept.</summary>
        public Concept Concept { get; set; }

        /// <summary>Only the characteristics of these botanical species; null or empty for all.</summary>
        public List<int> BotanicalSpeciesIds { get; set; }

        /// <summary>Only the characteristics of botanical species that harvests use.</summary>
        public bool DisplayOnlyUsedBotanicalSpecies { get; set; }

        /// <summary>True for the visible characteristics only; null or false for all.</summary>
        public bool? GetVisiblesOnly { get; set; }
    }
}

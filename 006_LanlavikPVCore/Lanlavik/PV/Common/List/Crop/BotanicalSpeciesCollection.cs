/*
 * A List of BotanicalSpecies, built empty or copied from a sequence of species.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>A list of BotanicalSpecies.</summary>
    public class BotanicalSpeciesCollection : List<BotanicalSpecies>
    {
        public BotanicalSpeciesCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public BotanicalSpeciesCollection(IEnumerable<BotanicalSpecies> items)
            : base(items)
        {
        }
    }
}

using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>What a smartphone searches in the referential supplies: the text typed (three characters at least), the supply
    /// families and botanical species, and its rights on each kind of supply.</summary>
    public class LoadReferentialSuppliesSpecificParams
    {
        public string IncrementalInput { get; set; }

        /// <summary>Supply kinds by their data value.</summary>
        public List<int> FamilyIds { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        public Right PhytoRight { get; set; }

        public Right FertiRight { get; set; }

        public Right SeedRight { get; set; }

        public Right OtherSupplyRight { get; set; }
    }
}

using Lanlavik.PV.Common.Parcels.Plot;
using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Botanical species of a crop.</summary>
    public class BotanicalSpecies
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public Guid UnitId { get; set; }

        public Guid ImageId { get; set; }

        public int SupplyKindId { get; set; }

        /// <summary>Code of the species in electronic data interchange.</summary>
        public string EDIBotanicalSpeciesCode { get; set; }

        /// <summary>What the Spanish field notebook adds to the species.</summary>
        public BotanicalSpeciesCuadernoInfo CuadernoInfo { get; set; }

        public AttachmentKind AttachmentKind { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>A variety of a crop's botanical species.</summary>
    public class Variety
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public short IsVisible { get; set; }

        public VarietyCuadernoInfo CuadernoInfo { get; set; }

        /// <summary>Identifier in the national referential; null for a farm's own variety.</summary>
        public Guid? NationalId { get; set; }

        public string NationalVarietyId { get; set; }

        /// <summary>The CAP specification given by default to the plots of the variety.</summary>
        public Guid? DefaultPACSpecificationId { get; set; }

        /// <summary>Aspect the item is drawn with on the maps; null when none.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }
    }
}

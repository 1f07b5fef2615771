using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>A growth stage of a botanical species, in its order of the crop's cycle.</summary>
    public class GrowthStage
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public short Order { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public string CodeII { get; set; }

        /// <summary>Identifier in the national referential; null for a farm's own stage.</summary>
        public Guid? NationalId { get; set; }

        /// <summary>1 when the stage comes from the referential.</summary>
        public short IsReferential { get; set; }

        public GrowthStageCuadernoInfo CuadernoInfo { get; set; }
    }
}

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
    }
}

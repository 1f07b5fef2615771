using System;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>Description of a harvest (product).</summary>
    public class HarvestDescription
    {
        public string Name { get; set; }

        public HarvestKinds HarvestKind { get; set; }

        /// <summary>1 for a harvest made by the farm.</summary>
        public short IsCustom { get; set; }

        public short IsVisible { get; set; }

        public Guid UnitId { get; set; }

        public HarvestOriginKind HarvestOriginKind { get; set; }

        /// <summary>0 when not chosen.</summary>
        public int BotanicalSpeciesId { get; set; }

        public Guid ImageId { get; set; }
    }
}

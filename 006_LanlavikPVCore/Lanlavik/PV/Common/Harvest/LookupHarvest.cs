using System;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>A harvest (product) as a lookup list shows it: its unit, kind, botanical species, visibility and origin
    /// (custom, from a standard crop or from a standard variety).</summary>
    public class LookupHarvest
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid UnitId { get; set; }

        public string UnitSymbol { get; set; }

        public HarvestKinds HarvestKind { get; set; }

        /// <summary>Label of the harvest kind in the user's language.</summary>
        public string HarvestKindName { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public string BotanicalSpeciesName { get; set; }

        /// <summary>1 when visible, 0 when hidden (as stored).</summary>
        public short IsVisible { get; set; }

        public string VegetalProductName { get; set; }

        public HarvestOriginKind HarvestOriginKind { get; set; }

        /// <summary>1 when the harvest is used by the farm group shown (its name is shown bold), else 0.</summary>
        public short IsUsed { get; set; }
    }
}

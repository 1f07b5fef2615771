using System;

namespace Lanlavik.PV.Common.Map.ZDH
{
    /// <summary>A ZDH (PV.ZDH): a numbered zone of a farm and a harvest year, drawn by a map object, with a density.</summary>
    public class ZDH
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        /// <summary>Number of the zone.</summary>
        public string ZDHNumber { get; set; }

        /// <summary>Density of the zone (PV.ZDHDensity).</summary>
        public int ZDHDensityId { get; set; }

        /// <summary>Surface of its map object, in the unit of the plot surfaces.</summary>
        public decimal PlanSurface { get; set; }
    }
}

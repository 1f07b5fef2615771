using System;

namespace Lanlavik.PV.Common.Map.ZDH
{
    /// <summary>A density of a hedge zone (ZDH), with the aspect it is drawn with.</summary>
    public class LookupZDHDensity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>The aspect of the density on the map; none where the domain gives the density no aspect (its zones are then drawn in the default aspect).</summary>
        public Guid? AspectId { get; set; }
    }
}

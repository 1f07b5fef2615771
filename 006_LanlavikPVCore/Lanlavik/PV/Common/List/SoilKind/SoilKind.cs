/*
 * Holds one soil kind of the farm's lists: name, code, visibility and system flags kept as shorts,
 * its aspect, an optional EDISoilKindId and its level-2 regions.
 */
using Lanlavik.PV.Common.Map.Representation;
using System;

namespace Lanlavik.PV.Common.List.SoilKind
{
    /// <summary>A soil kind from the farm's lists.</summary>
    public class SoilKind
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public short IsVisible { get; set; }

        public string Code { get; set; }

        public Aspect Aspect { get; set; }

        public int? EDISoilKindId { get; set; }

        public Lanlavik.Progiciel.Data.PostalAddress.RegionLevel2Collection SoilKindRegionLevels2 { get; set; }

        public short IsSystem { get; set; }
    }
}

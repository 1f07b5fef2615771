using System;

namespace Lanlavik.PV.Common.List.ZNT
{
    /// <summary>A kind of untreated zone (ZNT) along water, from the farm's lists.</summary>
    public class ZNTKind
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public string Code { get; set; }

        /// <summary>Position of the kind in the lists.</summary>
        public int Order { get; set; }

        /// <summary>Width of the zone, in metres.</summary>
        public decimal Distance { get; set; }

        public bool IsVisible { get; set; }

        /// <summary>1 when the kind comes from the referential.</summary>
        public short IsReferential { get; set; }

        public ZntKindKind Kind { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.List.Claim
{
    /// <summary>A claim (label, certification) from the farm's lists.</summary>
    public class Claim
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>1 when the item is offered in the lists, 0 when hidden.</summary>
        public short IsVisible { get; set; }

        /// <summary>Aspect the item is drawn with on the maps; null when none.</summary>
        public Lanlavik.PV.Common.Map.Representation.Aspect Aspect { get; set; }
    }
}

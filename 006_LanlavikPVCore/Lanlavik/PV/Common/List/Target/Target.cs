using System;

namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>A target (pest, disease, weed) of treatments, from the farm's lists.</summary>
    public class Target
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Kind of target; 0 when not chosen.</summary>
        public int TargetKindId { get; set; }

        /// <summary>Code of the target in electronic data interchange.</summary>
        public string EDICode { get; set; }

        public short IsVisible { get; set; }

        public TargetCuadernoInfo CuadernoInfo { get; set; }

        /// <summary>Identifier in the national referential; null for a farm's own target.</summary>
        public Guid? NationalId { get; set; }
    }
}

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
    }
}

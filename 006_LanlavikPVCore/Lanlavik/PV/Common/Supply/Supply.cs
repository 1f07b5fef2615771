using System;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A supply (seed, fertilizer, phyto, other supply...) of the farm's lists.</summary>
    public class Supply
    {
        public Guid Id { get; set; }

        public SupplyDescription SupplyDescription { get; set; } = new SupplyDescription();
    }
}

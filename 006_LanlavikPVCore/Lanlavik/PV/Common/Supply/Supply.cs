using System;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A supply (seed, fertilizer, phyto, other supply...) of the farm's lists.</summary>
    public class Supply
    {
        public Guid Id { get; set; }

        public SupplyDescription SupplyDescription { get; set; } = new SupplyDescription();

        /// <summary>The hazards of the supply (phytos, fertilizers and other supplies carry them).</summary>
        public ToxicityDescription ToxicityDescription { get; set; }

        /// <summary>The risk and safety phrases of the supply.</summary>
        public RiskAndSafetyPhrasesDescription RiskAndSafetyPhrasesDescription { get; set; } = new RiskAndSafetyPhrasesDescription();

        /// <summary>The lock status (SupplyDescription.IsLocked) the supply had when loaded; the update compares it to the new one.</summary>
        public short? OldLockStatus { get; set; }
    }
}

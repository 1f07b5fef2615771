using System;

namespace Lanlavik.PV.Common.Supply.OtherSupply
{
    /// <summary>Description of an other supply.</summary>
    public class OtherSupplyDescription
    {
        /// <summary>The farm group the supply belongs to; null for all.</summary>
        public Guid? FarmGroupId { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>Information on a harvest kept for the Spanish field notebook (cuaderno).</summary>
    public class HarvestCuadernoInfo
    {
        /// <summary>The vegetal product declared for the harvest.</summary>
        public short? VegetalProductId { get; set; }
    }
}

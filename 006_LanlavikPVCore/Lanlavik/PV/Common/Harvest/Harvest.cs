/*
 * Holds a harvested product: its Id, its description and its CuadernoInfo.
 */
using System;

namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>A harvest (product) of a crop.</summary>
    public class Harvest
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Starts non-null, while CuadernoInfo starts null.
        /// </summary>
        public HarvestDescription HarvestDescription { get; set; } = new HarvestDescription();

        public HarvestCuadernoInfo CuadernoInfo { get; set; }
    }
}

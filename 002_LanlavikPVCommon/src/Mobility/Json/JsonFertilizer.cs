/*
 * Holds six nutrient contents as decimals beside a string supply id, as plain data with no logic
 * of its own.
 */
namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A fertilizer as the mobile synchronisation JSON carries it.</summary>
    public class JsonFertilizer
    {
        public decimal CaContent { get; set; }

        public decimal KContent { get; set; }

        public decimal MgContent { get; set; }

        public decimal NContent { get; set; }

        public decimal PContent { get; set; }

        public decimal SContent { get; set; }

        /// <summary>
        /// Kept as a string, like the other ids these JSON types carry, rather than as a Guid.
        /// </summary>
        public string SupplyId { get; set; }
    }
}

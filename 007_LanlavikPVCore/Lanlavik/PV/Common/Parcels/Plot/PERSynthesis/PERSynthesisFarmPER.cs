/*
 * Holds decimal methanisation product inputs, conservation loss and a dry matter balance margin,
 * plus an integer altitude and a region kind with an integer threshold.
 */
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The farm-level PER settings of a harvest year: methanisation product inputs, altitude, losses and region.</summary>
    public class PERSynthesisFarmPER
    {
        public decimal LiquidProductNMethanisation { get; set; }

        public decimal SolidProductNMethanisation { get; set; }

        public decimal VegetablesWasteMethanisation { get; set; }

        public decimal SolidProductPMethanisation { get; set; }

        public decimal LiquidProductPMethanisation { get; set; }

        public int Altitude { get; set; }

        public decimal ConservationLoss { get; set; }

        public decimal DryMatterBalanceMarginError { get; set; }

        public RegionKind RegionKind { get; set; }

        /// <summary>
        /// This is a plain integer kept beside RegionKind, and the class applies no rule that links
        /// the two.
        /// </summary>
        public int RegionThreshold { get; set; }
    }
}

using Lanlavik.PV.Common.Spotifarm.Biomass;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>
    /// Class for the log of modification of canola measures of a plot
    /// </summary>
    internal sealed record PlotBiomassLog : PlotBiomassUpdate, IFertiPlotAuditable
    {
        private decimal? oldCanolaFreshWeightBegWinter;
        private decimal? oldCanolaFreshWeightEndWinter;

        /// <summary>
        /// Old fresh weight of canola before winter
        /// </summary>
        public decimal? OldCanolaFreshWeightBegWinter
        {
            get { return oldCanolaFreshWeightBegWinter; }
            set { oldCanolaFreshWeightBegWinter = value; }
        }

        /// <summary>
        /// Indicates if the value have changed
        /// </summary>
        public bool HasCanolaFreshWeightBegWinterChanged
        {
            get
            {
                decimal? oldValue = OldCanolaFreshWeightBegWinter;
                decimal? newValue = CanolaFreshWeightBegWinter;

               // Lifted nullable comparison: null against null counts as unchanged, and null
               // against any number counts as changed. Decimal equality ignores scale, so 1.0 and
               // 1.00 count as unchanged.
               return oldValue != newValue;
            }
        }

        /// <summary>
        /// Old fresh weight of canola after winter
        /// </summary>
        public decimal? OldCanolaFreshWeightEndWinter
        {
            get { return oldCanolaFreshWeightEndWinter; }
            set { oldCanolaFreshWeightEndWinter = value; }
        }

        /// <summary>
        /// Indicates if the value have changed
        /// </summary>
        public bool HasCanolaFreshWeightEndWinterChanged
        {
            get
            {
                decimal? oldValue = OldCanolaFreshWeightEndWinter;
                decimal? newValue = CanolaFreshWeightEndWinter;

               // Same null and scale rules as the before-winter check.
               return oldValue != newValue;
            }
        }

        /// <summary>
        /// Indicates if the measure have changed
        /// </summary>
        public bool HasChanged
        {
            get
            {
                // True when either measure differs, so one changed measure is enough to mark the
                // plot as changed.
                return HasCanolaFreshWeightBegWinterChanged || HasCanolaFreshWeightEndWinterChanged;
            }
        }

        /// <summary>
        /// Creates a log entry
        /// </summary>
        /// <param name="x">Update message</param>
        /// <returns>Log entry</returns>
        internal static PlotBiomassLog CreateLog(PlotBiomassUpdate x)
        {
            // Only the new values and identifiers are copied. Both old values start as null, so
            // until they are set, each Has...Changed flag is true whenever its new value is
            // non-null.
            return new PlotBiomassLog()
            {
                PlotId = x.PlotId,
                FertiPlotId = x.FertiPlotId,
                PlotName = x.PlotName,
                CanolaFreshWeightBegWinter = x.CanolaFreshWeightBegWinter,
                CanolaFreshWeightEndWinter = x.CanolaFreshWeightEndWinter,
                UserId = x.UserId,
                UserLogin = x.UserLogin,
                DomainId = x.DomainId,
                FarmId = x.FarmId,
                HarvestYearId = x.HarvestYearId
            };
        }
    }
}

/*
 * Carries one plot in the mobile synchronisation JSON, with dates and geometry kept as strings and
 * surfaces as decimals.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A plot as the mobile synchronisation JSON carries it.</summary>
    public class JsonPlot
    {
        public string CropType { get; set; }

        public string Id { get; set; }

        public string LastTracabilityClosingUserLogin { get; set; }

        public string MainFieldId { get; set; }

        public List<JsonPlotMileosRainCorrection> MileosRainCorrections { get; set; }

        /// <summary>
        /// Nullable, unlike Surface, so a missing plan surface stays distinct from zero.
        /// </summary>
        public decimal? PlanSurface { get; set; }

        public List<JsonPlotSurface> PlotSurfaces { get; set; }

        public string SowingDate { get; set; }

        /// <summary>
        /// A plain int, so it reads 0 when the JSON omits it.
        /// </summary>
        public int SowingWeek { get; set; }

        public decimal Surface { get; set; }

        public string Wkb { get; set; }

        public string SyncStatus { get; set; }
    }
}

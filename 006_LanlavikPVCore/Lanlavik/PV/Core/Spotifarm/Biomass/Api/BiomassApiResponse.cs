using System;

namespace Lanlavik.PV.Core.Spotifarm.Biomass.Api
{
    /// <summary>
    /// One biomass answer of the Spotifarm API for a plot: its kind (true for winter exit, false for winter entry),
    /// the average quantity, or an error code, and the date it was built.
    /// </summary>
    public class BiomassApiResponse
    {
        public PlotIdentification PlotIdentity { get; set; }

        public DateTime DateBuild { get; set; }

        public bool? Type { get; set; }

        public decimal? AverageQuantity { get; set; }

        public BiomassErrorCode? ErrorCode { get; set; }
    }
}

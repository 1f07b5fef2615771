using System;

namespace Lanlavik.PV.Common.Spotifarm.Biomass
{
    /// <summary>Biomass of rapeseed measured by Spotifarm for a ferti plot: fresh weight at winter entry and exit, with the user and farm that save it.</summary>
    public record PlotBiomassUpdate
    {
        public Guid PlotId { get; set; }

        public Guid FertiPlotId { get; set; }

        public string PlotName { get; set; }

        /// <summary>Fresh weight at winter entry; null leaves the stored value unchanged.</summary>
        public decimal? CanolaFreshWeightBegWinter { get; set; }

        /// <summary>Fresh weight at winter exit; null leaves the stored value unchanged.</summary>
        public decimal? CanolaFreshWeightEndWinter { get; set; }

        public Guid UserId { get; set; }

        public string UserLogin { get; set; }

        public int DomainId { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }
    }
}

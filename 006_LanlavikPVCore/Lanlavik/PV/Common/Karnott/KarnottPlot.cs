using System;

namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>
    /// A plot as the Karnott device takes it: its shape (WKB in base 64), its year, whether it is a main plot (else a
    /// sheet of one), the plot it follows, and its sowing and harvesting dates (the Internal ones being those the
    /// computation of dates works on).
    /// </summary>
    public class KarnottPlot
    {
        public Guid PlotId { get; set; }

        public string Name { get; set; }

        public Guid? MainPlotId { get; set; }

        public Guid? PreviousPlotId { get; set; }

        public bool IsMain { get; set; }

        public int Year { get; set; }

        /// <summary>Shape of the plot: its well-known binary form, in base 64.</summary>
        public string Wkb { get; set; }

        public DateTime? SowingDate { get; set; }

        public DateTime? HarvestingDate { get; set; }

        public DateTime InternalSowingDate { get; set; }

        public DateTime InternalHarvestingDate { get; set; }

        public Guid SupportId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmGroupId { get; set; }

        public int? BotanicalSpeciesId { get; set; }
    }
}

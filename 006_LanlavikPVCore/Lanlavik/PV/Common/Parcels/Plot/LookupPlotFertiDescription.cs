using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Fertilizing data of a plot as listed in lookups.</summary>
    public class LookupPlotFertiDescription
    {
        /// <summary>Harvesting date planned by the fertilizing plan.</summary>
        public DateTime? HarvestingDate { get; set; }

        /// <summary>Results of the plot's fertilizing plan, by element (doses before and after intake).</summary>
        public Dictionary<FertiElements, FertiPlotResult> FertiPlotResults { get; set; } = new Dictionary<FertiElements, FertiPlotResult>();

        /// <summary>Results of the plot itself, by element: the method chosen on it (before any fertilizing plan) and the intakes of its actions.</summary>
        public Dictionary<FertiElements, PlotResult> PlotResults { get; set; } = new Dictionary<FertiElements, PlotResult>();

        /// <summary>Nitrogen remaining after winter, as planned.</summary>
        public decimal? RemainsAfterWinter { get; set; }

        /// <summary>Apparent use coefficient of the nitrogen.</summary>
        public decimal? AppCoeffUse { get; set; }

        /// <summary>The plot's fertilizing plan, empty when it has none.</summary>
        public Guid FertiPlotId { get; set; }

        public Guid FertiPlotCropId { get; set; }

        public Guid FertiPlotVarietyId { get; set; }

        public string FertiPlotCropName { get; set; }

        public string FertiPlotVarietyName { get; set; }

        public int FertiPlotBotanicalSpeciesId { get; set; }

        public DateTime? SowingDate { get; set; }
    }
}

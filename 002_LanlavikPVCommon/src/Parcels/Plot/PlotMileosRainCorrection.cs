using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A rain correction of the Mileos data of a plot (PV.PlotMileosRainCorrection): the rain before and after a treatment on a date.</summary>
    public class PlotMileosRainCorrection
    {
        public DateTime? Date { get; set; }

        public decimal? BeforeTreatment { get; set; }

        public decimal? AfterTreatment { get; set; }
    }
}

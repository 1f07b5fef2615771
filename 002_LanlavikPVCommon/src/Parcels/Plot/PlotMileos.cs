using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Mileos (potato blight advice) data of a plot (PV.PlotMileos): growth stage dates, weather station and Mileos plot.</summary>
    public class PlotMileos
    {
        public DateTime? Raising30PercentDate { get; set; }

        public DateTime? ActiveGrowthDate { get; set; }

        public DateTime? StabilizedGrowthDate { get; set; }

        public DateTime? HaulmSenescenceDate { get; set; }

        public DateTime? HaulmStrippingDate { get; set; }

        public string WeatherStationConstructor { get; set; }

        public string StationConstructorCode { get; set; }

        public int? MileosPlotId { get; set; }

        public DateTime? ObservationDate { get; set; }

        public Guid? MileosTechnicianId { get; set; }

        /// <summary>The rain corrections of the plot (PV.PlotMileosRainCorrection), newest first.</summary>
        public System.Collections.Generic.List<PlotMileosRainCorrection> RainCorrections { get; set; } = new System.Collections.Generic.List<PlotMileosRainCorrection>();
    }
}

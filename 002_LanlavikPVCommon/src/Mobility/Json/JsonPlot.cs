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

        public string PlanSurface { get; set; }

        public string PlotSurfaces { get; set; }

        public string SowingDate { get; set; }

        public string SowingWeek { get; set; }

        public string Surface { get; set; }

        public string Wkb { get; set; }

        public string SyncStatus { get; set; }
    }
}

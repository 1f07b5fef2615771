namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The surfaces of a plot, in the plot-kind unit.</summary>
    public class PlotSurfaces
    {
        /// <summary>Declared surface.</summary>
        public decimal Surface { get; set; }

        /// <summary>Surface of the drawing; null when the plot has no shape.</summary>
        public decimal? PlanSurface { get; set; }

        // Unit, spreading surfaces and buffer-zone reductions of the plot.
        public System.Guid SurfaceUnitId { get; set; }

        public SPESpreadingSurfaceCollection PlotSPESpreadingSurfaces { get; set; }

        public PlotZNTSpreadingSurfaceCollection PlotZNTSpreadingSurfaces { get; set; }

        public ZNTReductionResident ZntReductionResident { get; set; }

        public ZNTReductionAqua ZntReductionAqua { get; set; }

        public bool ZNTComputedWithSnas { get; set; }

        /// <summary>A copy of the surfaces that shares nothing with them: its SPE and ZNT entries are copies too, so a
        /// linked plot's entries may change without touching these.</summary>
        public PlotSurfaces Clone()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<PlotSurfaces>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        }
    }
}

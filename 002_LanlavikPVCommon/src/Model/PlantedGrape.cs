namespace Lanlavik.PV.Common.Model
{
    /// <summary>A planted grape (vine plot, PV.PlantedGrape) as the queries name its columns.</summary>
    public class PlantedGrape
    {
        public System.Guid? PlotId { get; set; }
    }
}

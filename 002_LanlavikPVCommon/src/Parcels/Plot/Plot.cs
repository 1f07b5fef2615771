namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot (PV.Plot, a parcel of a farm for a harvest year) as the queries name its columns.</summary>
    public class Plot
    {
        public System.Guid? FarmId { get; set; }

        public System.Guid? HarvestYearId { get; set; }

        public System.Guid Id { get; set; }

        public System.Guid? VarietyId { get; set; }

        public PlotDescription PlotDescription { get; set; } = new PlotDescription();

        /// <summary>Cuaderno (Spanish field notebook) data; null when the plot has none.</summary>
        public CuadernoPlot CuadernoPlot { get; set; }
    }
}

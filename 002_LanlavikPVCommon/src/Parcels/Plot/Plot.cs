namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot (parcel, PV.Plot) of a farm for a harvest year, as the queries name its columns.</summary>
    public class Plot
    {
        public System.Guid? FarmId { get; set; }

        public System.Guid? HarvestYearId { get; set; }

        public System.Guid Id { get; set; }

        public System.Guid? VarietyId { get; set; }

        public PlotDescription PlotDescription { get; set; } = new PlotDescription();

        /// <summary>Cuaderno (Spanish field notebook) data; null when the plot has none.</summary>
        public CuadernoPlot CuadernoPlot { get; set; }

        /// <summary>The actions done on the plot (loaded when asked for).</summary>
        public Lanlavik.PV.Common.Action.ActionCollection Actions { get; set; }
    }
}

using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot (parcel) of a farm for a harvest year.</summary>
    public class Plot
    {
        public Guid Id { get; set; }

        public PlotDescription PlotDescription { get; set; } = new PlotDescription();

        /// <summary>Cuaderno (Spanish field notebook) data; null when the plot has none.</summary>
        public CuadernoPlot CuadernoPlot { get; set; }
    }
}

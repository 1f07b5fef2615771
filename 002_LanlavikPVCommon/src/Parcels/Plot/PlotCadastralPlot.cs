using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Link of a plot to a cadastral plot.</summary>
    public class PlotCadastralPlot
    {
        public Guid PlotId { get; set; }

        public Guid CadastralPlotId { get; set; }
    }
}

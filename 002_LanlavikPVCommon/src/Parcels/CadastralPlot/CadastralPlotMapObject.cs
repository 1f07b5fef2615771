using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>A cadastral plot with its map object.</summary>
    public class CadastralPlotMapObject
    {
        public CadastralPlot CadastralPlot { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}

using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot with its map object, as the plot adders, cutters and mergers hand them to the map DAL.</summary>
    public class PlotMapObject
    {
        public PlotMapObject()
        {
        }

        public PlotMapObject(Plot plot, PVMapObject mapObject)
        {
            Plot = plot;
            MapObject = mapObject;
        }

        public Plot Plot { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}

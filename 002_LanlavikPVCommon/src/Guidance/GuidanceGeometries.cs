using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>Map objects of a guidance: its outline, the polygons of its tracks and of its worked and not worked headlands.</summary>
    public class GuidanceGeometries
    {
        public PVMapObject OutlineMapObject { get; set; }

        public PVMapObjectCollection TrackPolygonMapObjects { get; set; }

        public PVMapObjectCollection WorkedHeadLandPolygonMapObjects { get; set; }

        public PVMapObjectCollection NotWorkedHeadLandPolygonMapObjects { get; set; }
    }
}

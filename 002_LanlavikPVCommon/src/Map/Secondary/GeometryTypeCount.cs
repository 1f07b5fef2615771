namespace Lanlavik.PV.Common.Map.Secondary
{
    /// <summary>How many secondary objects of each geometry a filter selects.</summary>
    public class GeometryTypeCount
    {
        public int PointCount { get; set; }

        public int LineCount { get; set; }

        public int PolygonCount { get; set; }
    }
}

namespace Lanlavik.PV.Common.Map
{
    /// <summary>What the mouse is attracted onto: the points, the segments (lines), or both; the other names are aliases.</summary>
    public enum AttractWhereKind
    {
        Points = 1,
        Lines = 2,
        PointsAndLines = 3,
        Point = Points,
        OnPoints = Points,
        Segment = Lines,
        OnSegments = Lines,
        PointAndSegment = PointsAndLines,
        OnPointsAndSegments = PointsAndLines
    }
}

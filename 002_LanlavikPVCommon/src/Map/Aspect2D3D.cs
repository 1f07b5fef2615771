namespace Lanlavik.PV.Common.Map
{
    /// <summary>How a point aspect is displayed (PV.PointAspect.DisplayMode).</summary>
    public enum Aspect2D3D
    {
        Mode2d = 0,
        Mode3d = 1,
        /// <summary>Drawn flat, as in 2D.</summary>
        Flat2D = Mode2d,
        _2D = Mode2d,
        _3D = Mode3d,
    }
}

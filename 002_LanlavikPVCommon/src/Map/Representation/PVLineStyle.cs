namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>Style of a line aspect; its number is stored in PV.LineAspect.PenStyleId.</summary>
    public enum PVLineStyle
    {
        Solid = 0,
        Plain,
        Plain1,
        WithoutLine,
        Dash,
        Dash1,
        Dash2,
        Dash3,
        Dash4,
        Dash5,
        Dash6,
        Dash7,
        Dash8,
        Dash9,
        DashDot,
        DoubleLimit,
        IncurveLimit,
        TumbleLimit,
    }
}

// Stand-in for the maker's framework enum Lanlavik.IC.Core.Representation.LineStyle: the pen style a map surface is outlined with.
namespace Lanlavik.IC.Core.Representation
{
    public enum LineStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        LongDash,
        LongDashDot,
        LongDashDotDot,
        ShortDash,
        ShortDashDotDot,
        SmallDot,
        Inside,
        Insetrim,
        Outline,
        Outrim,
        ShadowedLline,
        DoubleLine,
        /// <summary>No line drawn.</summary>
        None,
        Transparent = None
    }
}

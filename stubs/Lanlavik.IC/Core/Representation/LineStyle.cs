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
        DashAndDot = 17,
        LINESTYLE_MIXED = 18,
        LINESTYLE_NULL = 19,
        STerretilhFlowerbed = 20,
        STerretilhGrapevine = 21,
        STerretilhGrid = 22,
        STerretilhOliveTree = 23,
        STerretilhOrchard = 24,
        STerretilhParcel = 25,
        STerretilhPlot = 26,
        STerretilhPreexisting = 27,
        STerretilhSurfacePlot = 28
    }
}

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
        Transparent = None,
        DashAndDot = 18,
        LINESTYLE_MIXED = 19,
        LINESTYLE_NULL = 20,
        STerretilhFlowerbed = 21,
        STerretilhGrapevine = 22,
        STerretilhGrid = 23,
        STerretilhOliveTree = 24,
        STerretilhOrchard = 25,
        STerretilhParcel = 26,
        STerretilhPlot = 27,
        STerretilhPreexisting = 28,
        STerretilhSurfacePlot = 29,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Custom = 30,
        // Names the Parcels screens give (numbers chosen past the others); drawn solid
        COLUMN_RESERV = 31
    }
}

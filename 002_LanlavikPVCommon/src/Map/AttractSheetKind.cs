namespace Lanlavik.PV.Common.Map
{
    /// <summary>On which sheets (or elements) the mouse is attracted: the active sheet, the visible ones, the visible
    /// non-active ones, the selected elements (All), or the objects of a kind.</summary>
    public enum AttractSheetKind
    {
        Actif = 1,
        Visible = 2,
        VisibleNonActive = 3,
        All = 4,
        Plot = 5,
        PlotWorksite = 6,
        Worksite = 7,
        Sampling = 8,
        Grid = 9,
        OnSheetPlot = 10,
        OnSheetPlanning = 11,
        OnSheetIrrigation = 12
    }
}

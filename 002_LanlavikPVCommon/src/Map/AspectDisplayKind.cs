namespace Lanlavik.PV.Common.Map
{
    /// <summary>How the aspects of a sheet are drawn (PV.MapSheetSettings.AspectDisplayKindId).</summary>
    public enum AspectDisplayKind
    {
        Fill = 0,
        AreaPercent = 1,
        Bullets = 2,
        Filled = 3,
        Hollow = 4,
        Selected = 5
    }
}

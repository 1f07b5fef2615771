namespace Lanlavik.PV.Common.Map
{
    /// <summary>Which traces the map shows (PV.MapUserSettings.DisplayTraceKind, stored as the member's number in text; the numbers are chosen).</summary>
    public enum DisplayTraceKind
    {
        ActiveElements = 1,

        NonActiveAndVisibleSheets = 2,

        All = 3
    }
}

namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// What a map print takes in: the current screen, all the objects of the active sheet (the selection), or the
    /// printing zones, one page each.
    /// </summary>
    public enum MapGripKind
    {
        PrintScreen = 0,
        AllMarkers = 1,
        Selection = AllMarkers,
        PrintingZone = 2,
        PrintingZones = PrintingZone,
        CM = 3,
        PlanPrinting = 4,
        ScreenPrinting = 5,
        Filter = 6
    }
}

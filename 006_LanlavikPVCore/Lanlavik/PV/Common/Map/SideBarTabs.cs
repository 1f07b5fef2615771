namespace Lanlavik.PV.Common.Map
{
    /// <summary>Tabs of the map side bar a sheet business kind offers (stored as an integer).</summary>
    [System.Flags]
    public enum SideBarTabs
    {
        Default = 0,
        Sheets = 1,
        Toolbox = 2
    }
}

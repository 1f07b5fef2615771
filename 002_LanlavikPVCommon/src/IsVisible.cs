namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Whether a list entry is shown, as its IsVisible flag stores it (a short; PVLookupHelper greys an entry whose flag is
    /// 0).
    /// </summary>
    public enum IsVisible : short
    {
        Visible = 1
    }
}

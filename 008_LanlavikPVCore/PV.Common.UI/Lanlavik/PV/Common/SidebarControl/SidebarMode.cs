namespace Lanlavik.PV.Common.SidebarControl
{
    /// <summary>
    /// How a side bar is shown: expanded (the current item's content beside its buttons) or collapsed (its buttons alone).
    /// </summary>
    public enum SidebarMode
    {
        Expand = 0,
        Collapse = 1
    }
}

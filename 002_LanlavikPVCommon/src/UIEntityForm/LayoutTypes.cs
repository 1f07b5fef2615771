namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>How the master and the detail of a display mode are laid out (PV.Format_DisplayMode.LayoutTypeId).</summary>
    public enum LayoutTypes
    {
        Horizontal = 0,
        Vertical = 1
    }
}

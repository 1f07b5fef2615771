namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Whether a row is shown in the lists, as its IsVisible column stores it (a smallint: 1 shown, as the engine's
    /// queries select the visible rows).
    /// </summary>
    public enum VisibilityCode : short
    {
        Visible = 1,
    }
}

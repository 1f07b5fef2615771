namespace Lanlavik.PV.Common.Action
{
    /// <summary>Visibility of an action (ActionDescription.IsVisible, a smallint): an advised action identified but
    /// not shown yet is invisible.</summary>
    public enum ActionDescriptionVisibilities : short
    {
        Invisible = 0,
        Visible = 1
    }
}

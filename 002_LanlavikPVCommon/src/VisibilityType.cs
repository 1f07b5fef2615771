namespace Lanlavik.PV.Common
{
    /// <summary>The visibility of an item of a list, stored in its IsVisible short: a deleted item is archived (hidden,
    /// kept for the data that name it).</summary>
    public enum VisibilityType : short
    {
        Archived = 0,
        Visible = 1
    }
}

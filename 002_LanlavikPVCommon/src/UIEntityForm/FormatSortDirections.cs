namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>How a saved grid column is sorted (the IsSort column of the formats).</summary>
    public enum FormatSortDirections
    {
        NoSort = 0,
        Ascending = 1,
        Descending = 2
    }
}

namespace Lanlavik.PV.Common
{
    /// <summary>How much of an entity a load reads: only the ids, the ids and labels, or a small, medium or full set of fields.</summary>
    public enum LoadingLevel
    {
        Full = 0,
        Id = 1,
        Label = 2,
        Small = 3,
        Medium = 4,
        /// <summary>The ids and the display labels.</summary>
        Id_And_Display = 5
    }
}

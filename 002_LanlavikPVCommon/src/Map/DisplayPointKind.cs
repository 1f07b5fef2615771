namespace Lanlavik.PV.Common.Map
{
    /// <summary>Whose vertices the map shows, and how a vertex is drawn (PV.MapUserSettings.DisplayPointKindId; the ids are
    /// chosen, the list table is not in the first commit).</summary>
    public enum DisplayPointKind
    {
        /// <summary>The vertices of the active objects.</summary>
        Active = 1,

        /// <summary>The vertices of all objects.</summary>
        All = 2,

        // The shapes a vertex is drawn with, which the map settings screen offers.
        CIRCLE = 3,
        SIMPLE_PLUS = 4,
        SQUARE = 5,
        DOT = 6
    }
}

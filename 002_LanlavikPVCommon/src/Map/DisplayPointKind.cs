namespace Lanlavik.PV.Common.Map
{
    /// <summary>Whose vertices the map shows (PV.MapUserSettings.DisplayPointKindId; the ids are chosen, the list table is not in the first commit).</summary>
    public enum DisplayPointKind
    {
        /// <summary>The vertices of the active objects.</summary>
        Active = 1,

        /// <summary>The vertices of all objects.</summary>
        All = 2
    }
}

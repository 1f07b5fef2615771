namespace Lanlavik.PV.Common.Map
{
    /// <summary>Which sheets' labels the map shows (PV.MapUserSettings.DisplayLabelKindId; the ids are chosen).</summary>
    public enum DisplayLabelKind
    {
        ActiveSheet = 1,

        AllSheet = 2,

        /// <summary>The labels of a tool measuring surfaces (its parts' areas): the sheets' own labels are hidden.</summary>
        Areas = 3,

        /// <summary>The labels of a tool drawing geometries (its geometry's own): the sheets' own labels are hidden.</summary>
        Geometry = 4,

        /// <summary>The labels of a tool measuring a value (a distance): the sheets' own labels are hidden.</summary>
        Value = 5
    }
}

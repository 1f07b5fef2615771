namespace Lanlavik.PV.Common.Map
{
    /// <summary>Which sheets' labels the map shows (PV.MapUserSettings.DisplayLabelKindId; the ids are chosen).</summary>
    public enum DisplayLabelKind
    {
        ActiveSheet = 1,

        AllSheet = 2
    }
}

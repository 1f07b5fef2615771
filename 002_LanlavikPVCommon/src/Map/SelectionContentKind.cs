namespace Lanlavik.PV.Common.Map
{
    /// <summary>
    /// What the selection of a map holds, as the trace commands read it: the state of the selected objects against their
    /// traces (intake, outtake, following, mixed, undefined) and the trace side bar's cases (nothing selected, objects of
    /// the trace or of the sheet, a trace with no object behind it, objects without borders).
    /// </summary>
    public enum SelectionContentKind
    {
        UNDEFINED,
        INTAKE,
        OUTTAKE,
        FOLLOWING,
        MIXED,
        Empty,
        SelectObjectsOfTrace,
        SelectObjectsOfSheet,
        NoObjectBehindTrace,
        ObjectsWithoutBorders
    }
}

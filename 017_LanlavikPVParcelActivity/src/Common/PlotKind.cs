namespace Lanlavik.PV.Common;

/// <summary>
/// Kinds of PV.Plot rows (PVPlotKindId): the field kinds of the crop plan (the values of
/// <see cref="ParcelActivity.Fields.Enums.PVPlotKinds"/>) and the decision heaps, which are plots that are not fields.
/// </summary>
public enum PlotKind
{
    Main = 1,
    Secondary = 2,
    PreviousUndersown = 4,
    NextUndersown = 8,
    Trace = 16,
    DecisionHeap = 32
}

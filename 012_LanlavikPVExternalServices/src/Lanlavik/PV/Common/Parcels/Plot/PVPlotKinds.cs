namespace Lanlavik.PV.Common.Parcels.Plot;

/// <summary>
/// Kinds of field, with the values of the ParcelActivity API (flags); All combines every kind.
/// </summary>
public enum PVPlotKinds
{
    Undefined = 0,
    Main = 1,
    Secondary = 2,
    PreviousUndersown = 4,
    NextUndersown = 8,
    Trace = 16,
    All = Main | Secondary | PreviousUndersown | NextUndersown | Trace,
}
